/*
 * Covers the keyframed parameter classes: adding, overwriting, removing and shifting keyframes,
 * recording over an existing span, interpolation in GetValue, and saving to XML and loading back
 * under a different culture. Str and Vec build a string keyframe or a linear 2D keyframe at a
 * given time.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace melvimex.Tests
{
	public class ParamTests
	{
		static StringKeyframe Str(long time, string value)
		{
			return new StringKeyframe { Time = time, Value = value };
		}

		static LinearVector2Keyframe Vec(long time, float x, float y)
		{
			return new LinearVector2Keyframe { Time = time, Value = new Vector2(x, y) };
		}

		[Fact]
		public void KeyframesAreAddedOverwrittenRemovedAndShiftedInTimeOrder()
		{
			ParamString p = new ParamString("Text", "Text", "");
			p.AddKeyframe(Str(100, "a"));
			p.AddKeyframe(Str(200, "b"));
			p.AddKeyframe(Str(50, "c"));
			// AddKeyframe keeps the list sorted by time whatever the insertion order.
			Assert.Equal(new List<long> { 50, 100, 200 }, p.GetParamKeyframeTime());

			// The same time keeps the stored keyframe and takes the new value.
			Assert.NotNull(p.AddKeyframe(Str(100, "x")));
			Assert.Equal(3, p.KeyframeList.Count);
			Assert.Equal("x", p.KeyframeList[1].Value);

			Assert.True(p.RemoveKeyframe(50));
			Assert.False(p.RemoveKeyframe(999));
			// After 50 is removed, shifting 100 by 300 turns {100, 200} into {200, 400}, and the
			// shifted value "x" moves with it to index 1.
			Assert.True(p.ShiftKeyframe(100, 300));
			Assert.Equal(new List<long> { 200, 400 }, p.GetParamKeyframeTime());
			Assert.Equal("x", p.KeyframeList[1].Value);

			// A missing time shifts nothing and loses nothing; a shift onto the last keyframe is refused.
			Assert.False(p.ShiftKeyframe(new List<long> { 200, 999 }, 10));
			Assert.Equal(new List<long> { 200, 400 }, p.GetParamKeyframeTime());
			Assert.False(p.CanShiftKeyframe(new List<long> { 200 }, 200));
		}

		[Fact]
		public void RecordingReplacesTheTakenSpanAndStartsGroups()
		{
			ParamString p = new ParamString("Text", "Text", "");
			p.AddKeyframe(Str(0, "old0"));
			p.AddKeyframe(Str(150, "old150"));
			p.AddKeyframe(Str(300, "old300"));

			// Recording from 100 to 200 replaces the keyframes inside that span, so old150 gives
			// way to r150 while 0 and 300 outside it stay.
			p.BeginRecord(Str(100, "r100"));
			p.Record(Str(150, "r150"));
			Assert.NotNull(p.Record(Str(120, "late")));	// earlier than the last recorded time: dropped
			p.FinishRecord(Str(200, "r200"));

			Assert.Equal(new List<long> { 0, 100, 150, 200, 300 }, p.GetParamKeyframeTime());
			Assert.Equal("r150", p.KeyframeList[2].Value);
			// The recorded keyframes form one group of their own, between single-keyframe groups
			// for the untouched ones, and the temporary list is emptied once recording finishes.
			Assert.Equal(new List<List<long>> { new List<long> { 0 }, new List<long> { 100, 150, 200 }, new List<long> { 300 } }, p.GetParamKeyframeTimeGroup());
			Assert.Empty(p.TempKeyframeList);
		}

		[Fact]
		public void GetValueInterpolatesBetweenKeyframes()
		{
			ParamVector2 v = new ParamVector2("Pos", "Pos", 1f, 1f);
			v.AddKeyframe(Vec(100, 0f, 0f));
			v.AddKeyframe(Vec(200, 10f, 20f));
			// Until Animated is set, GetValue returns the static x of 1 whatever keyframes exist.
			Assert.Equal(1f, v.GetValue(150).x);	// not animated: the static value

			v.Animated = true;
			// 125 lies a quarter of the way from 100 to 200, so (0, 0) to (10, 20) gives (2.5, 5);
			// before the first keyframe the first value holds, and after the last keyframe the
			// last value holds.
			Vector2 mid = v.GetValue(125);
			Assert.Equal(2.5f, mid.x);
			Assert.Equal(5f, mid.y);
			Assert.Equal(0f, v.GetValue(50).x);
			Assert.Equal(20f, v.GetValue(300).y);

			// A string holds the left value up to the next keyframe's own time.
			ParamString s = new ParamString("Text", "Text", "");
			s.AddKeyframe(Str(100, "a"));
			s.AddKeyframe(Str(200, "b"));
			s.Animated = true;
			Assert.Equal("a", s.GetValue(199));
			Assert.Equal("b", s.GetValue(200));
		}

		[Fact]
		public void SavedParamsLoadBackWithTheirKeyframes()
		{
			SortedList<string, string> items = new SortedList<string, string> { { "k1", "One" }, { "k2", "Two" } };
			ParamComboBox combo = new ParamComboBox("Combo", "C", "k1", items) { Animated = true };
			// The GroupStart role is given so that the role is also shown to survive the save and
			// load.
			combo.AddKeyframe(new StringKeyframe { Time = 10, Value = "k2", RoleID = KeyframeRoleID.GroupStart });
			ParamString text = new ParamString("Text", "T", "hello");
			text.AddKeyframe(Str(20, "bye"));
			ParamCheckBox check = new ParamCheckBox("Check", "B", true, "");
			check.AddKeyframe(new BoolKeyframe { Time = 30, Value = false });
			ParamVector2 vec = new ParamVector2("Pos", "P", 1.5f, -2f);
			vec.AddKeyframe(Vec(40, 3f, 4f));
			ParamTemplate template = new ParamTemplate("Tmpl", "M", null, "a.xaml");
			template.AddKeyframe(Str(50, "b.xaml"));

			StringWriter xml = new StringWriter();
			// Saved under a comma-decimal locale, loaded under this one.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// The vector values 1.5 and -2 are read back after the culture is restored, so the
			// saved text must not depend on the culture's decimal separator.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (XmlWriter w = XmlWriter.Create(xml))
				{
					ProjectWriter writer = new ProjectWriter(w);
					writer.beginNode("ParamList");
					combo.save(writer);
					text.save(writer);
					check.save(writer);
					vec.save(writer);
					template.save(writer);
					writer.endNode();
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			// Each param reads its own element back, as ParameterListLoad hands it over.
			ParamComboBox c2 = new ParamComboBox();
			ParamString t2 = new ParamString();
			ParamCheckBox b2 = new ParamCheckBox();
			ParamVector2 v2 = new ParamVector2("", "", 0f, 0f);
			ParamTemplate m2 = new ParamTemplate();
			using (XmlReader r = XmlReader.Create(new StringReader(xml.ToString())))
			{
				// ReadToDescendant enters ParamList at its first child, and each ReadToFollowing
				// moves to the next element of that name, so the loads must follow the save order.
				r.ReadToDescendant("ParamComboBox");
				c2.load(r);
				r.ReadToFollowing("ParamString");
				t2.load(r);
				r.ReadToFollowing("ParamCheckBox");
				b2.load(r);
				r.ReadToFollowing("ParamVector2");
				v2.load(r);
				r.ReadToFollowing("ParamTemplate");
				m2.load(r);
			}

			Assert.Equal("Combo", c2.Name);
			Assert.Equal("C", c2.CharCode);
			Assert.True(c2.Animated);
			Assert.Equal("k1", c2.ValueNotAnimated);
			Assert.Equal(10, c2.KeyframeList[0].Time);
			Assert.Equal("k2", c2.KeyframeList[0].Value);
			Assert.Equal(KeyframeRoleID.GroupStart, c2.KeyframeList[0].RoleID);

			Assert.Equal("hello", t2.ValueNotAnimated);
			Assert.Equal("bye", t2.KeyframeList[0].Value);

			Assert.True(b2.ValueNotAnimated);
			Assert.False(b2.KeyframeList[0].Value);

			Assert.Equal(1.5f, v2.ValueNotAnimated.x);
			Assert.Equal(-2f, v2.ValueNotAnimated.y);
			Assert.Equal(40, v2.KeyframeList[0].Time);
			Assert.Equal(4f, v2.KeyframeList[0].Value.y);
			Assert.Equal("b.xaml", m2.KeyframeList[0].Value);

			// setValue applies a loaded param to an element's own one, keeping that one's items.
			ParamComboBox target = new ParamComboBox("Combo", "C", "k2", items);
			// setValue takes the value and keyframes from the loaded param: k2 becomes k1, and
			// exactly the one loaded keyframe is kept.
			target.setValue(c2);
			Assert.Equal("k1", target.ValueNotAnimated);
			Assert.Single(target.KeyframeList);
		}
	}
}
