/*
 * Drives EffectElement through a counting subclass: writing an effect as XML and reading it back
 * the way the project loader does, the resource state that gates Draw and ControlInstanceResource,
 * and building a plugin factory from an attribute-tagged type.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace melvimex.Tests
{
	public class ElementTests
	{
		// An effect that counts what the engine asks of it.
		class CountingEffect : EffectElement
		{
			public int drawCount, createCount, clearCount;
			public Dictionary<string, string> optional = new Dictionary<string, string>();

			public CountingEffect() { Info.CharCode = "Test.Counting"; }

			public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info) { drawCount++; return true; }
			public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { createCount++; }
			public override void OnClearInstanceResource() { clearCount++; }
			public override object deepCopy() { return null; }

			/// <summary>
			/// Whatever is put here is written under the effect's Optional child node.
			/// </summary>
			protected override void saveOptionalData(Dictionary<string, string> table)
			{
				foreach (var kv in optional) table.Add(kv.Key, kv.Value);
			}
		}

		/// <summary>
		/// The factory test reads this value back as Priority.
		/// </summary>
		[EffectElementPriority(25.0)]
		class PriorityEffect : CountingEffect { }

		[Fact]
		public void EffectSave_WritesTheNodeThatLoadEffectListReads()
		{
			var effect = new CountingEffect();
			effect.optional.Add("Mode", "2");
			var xml = new StringWriter();
			using (var w = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				// The effect is written inside an EffectList wrapper, so the reader meets it where
				// the loader expects it.
				w.WriteStartElement("EffectList");
				effect.save(new ProjectWriter(w));
				w.WriteEndElement();
			}

			var reader = XmlReader.Create(new StringReader(xml.ToString()));
			reader.MoveToContent();
			// MoveToContent stops on EffectList, and this Read moves to the effect's own element;
			// the next Read reaches its Optional child.
			reader.Read();
			Assert.Equal("Test.Counting", reader.GetAttribute("CharCode"));
			reader.Read();
			Assert.Equal("Optional", reader.Name);
			Assert.Equal("2", Element.loadOptionalData(reader)["Mode"]);
		}

		[Fact]
		public void Effect_DrawsOnlyWithCreatedResources_AndFreesThemWithoutASource()
		{
			var effect = new CountingEffect();
			// A new effect's resource state is not Created, so Draw returns false and never
			// reaches OnDraw.
			Assert.False(effect.Draw(null, null, new DrawSchedule()));
			Assert.Equal(0, effect.drawCount);

			effect.InstanceResourceState = Element.ResourceState.Created;
			Assert.True(effect.Draw(null, null, new DrawSchedule()));
			Assert.Equal(1, effect.drawCount);

			// A default DrawSchedule gives no source, so resources are cleared instead of created
			// and the state falls back to None.
			effect.ControlInstanceResource(new DrawSchedule(), new AudioSetting());
			Assert.Equal(0, effect.createCount);
			Assert.Equal(1, effect.clearCount);
			Assert.Equal(Element.ResourceState.None, effect.InstanceResourceState);
			Assert.False(effect.isReadyToDraw(new DrawSchedule()));
		}

		[Fact]
		public void EffectFactory_TakesThePriorityFromTheAttribute()
		{
			// The factory is built by reflection from the type, taking charCode from the
			// instance's Info and priority from the attribute.
			EffectPluginFactory factory = global::Module1.CreateEffectPluginFactory(typeof(PriorityEffect).Assembly, typeof(PriorityEffect));
			Assert.Equal(25.0, factory.Priority);
			Assert.Equal("Test.Counting", factory.charCode);
			Assert.IsType<PriorityEffect>(factory.CreateInstance());
		}
	}
}
