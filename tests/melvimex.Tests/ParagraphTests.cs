/*
 * Lays out short strings with Paragraph and reads its private character lists by reflection to
 * check line breaks, horizontal and vertical alignment, colour and shadow propagation, freeing of
 * glyph surfaces and FontSetting copying. Layout fills a Paragraph.Desc, calls Setup and turns
 * each entry of the private "current" list into a tuple; the line index is taken from the first
 * element of that entry's cellSize array.
 */
using System.Collections;
using System.Linq;
using Xunit;

namespace melvimex.Tests
{
	public class ParagraphTests
	{
		// The laid-out characters as (code, line, posX, posY, width).
		static (char code, int line, float x, float y, float w)[] Layout(string str, float w, Paragraph.ALIGN h_align, Paragraph.ALIGN v_align)
		{
			var desc = new Paragraph.Desc();
			desc.font.Set("DejaVu Sans", 20f);
			desc.str = str;
			desc.w = w;
			desc.h = 200f;
			desc.h_align = h_align;
			desc.v_align = v_align;
			var paragraph = new Paragraph();
			paragraph.Setup(desc);
			// The field names read here must match the entry type's public fields, or GetField
			// returns null and the read throws.
			var current = (IList)typeof(Paragraph).GetField("current", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(paragraph);
			return current.Cast<object>().Select(c =>
			{
				var t = c.GetType();
				return ((char)t.GetField("code").GetValue(c), ((int[])t.GetField("cellSize").GetValue(c))[0],
					(float)t.GetField("posX").GetValue(c), (float)t.GetField("posY").GetValue(c), (float)t.GetField("width").GetValue(c));
			}).ToArray();
		}

		[Fact]
		public void LineFeedStartsANewLineBelowAtTheLeftEdge()
		{
			var chars = Layout("ab\ncd", 1000f, Paragraph.ALIGN.MIN, Paragraph.ALIGN.MIN);

			Assert.Equal("abcd", new string(chars.Select(c => c.code).ToArray()));
			Assert.Equal(new[] { 0, 0, 1, 1 }, chars.Select(c => c.line).ToArray());
			// In a 1000-wide box, left alignment puts the first character at -500, half the width
			// left of the centre, so x is measured from the box centre; the second line has a
			// smaller y, so y grows upwards.
			Assert.Equal(-500f, chars[0].x, 3);
			Assert.Equal(chars[0].x, chars[2].x, 3);
			Assert.True(chars[2].y < chars[0].y);
		}

		[Fact]
		public void ALineWiderThanTheBoxBreaksButKeepsOneCharacter()
		{
			// A 1-unit box is narrower than any glyph, yet every line still takes one character,
			// so wrapping never makes an empty line.
			var chars = Layout("abc", 1f, Paragraph.ALIGN.MIN, Paragraph.ALIGN.MIN);

			Assert.Equal(new[] { 0, 1, 2 }, chars.Select(c => c.line).ToArray());
		}

		[Fact]
		public void RightAlignmentEndsEachLineAtTheRightEdge()
		{
			// Lines ended by '\n', and lines ended by wrapping.
			foreach (var (str, w) in new[] { ("ab\ncd", 300f), ("abcdef", 40f) })
			{
				var lines = Layout(str, w, Paragraph.ALIGN.MAX, Paragraph.ALIGN.MIN).GroupBy(c => c.line).ToArray();

				Assert.True(lines.Length > 1);
				// In centre-based coordinates the right edge is at w/2; the last character's x
				// plus its width must reach it within two decimals, for lines ended by '\n' and
				// for wrapped lines alike.
				Assert.All(lines, line => Assert.Equal(w * 0.5f, line.Last().x + line.Last().w, 2));
			}
		}

		[Fact]
		public void MiddleAlignmentCentresTheBlockBetweenTopAndBottom()
		{
			float y(Paragraph.ALIGN v_align) => Layout("ab", 300f, Paragraph.ALIGN.MIN, v_align)[0].y;

			// Middle alignment puts the first line exactly halfway between its top-aligned and
			// bottom-aligned positions.
			Assert.Equal((y(Paragraph.ALIGN.MIN) + y(Paragraph.ALIGN.MAX)) * 0.5f, y(Paragraph.ALIGN.MDL), 2);
		}

		[Fact]
		public void NewCharactersTakeTheParagraphColour()
		{
			var desc = new Paragraph.Desc();
			desc.font.Set("DejaVu Sans", 20f);
			desc.str = "ab";
			desc.w = 1000f;
			desc.color = 0x11223344;
			var paragraph = new Paragraph();
			paragraph.Setup(desc);
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			// "character" is a separate private list from "current", holding each character's
			// colour, info and resource.
			var characters = ((IList)typeof(Paragraph).GetField("character", flags).GetValue(paragraph)).Cast<object>().ToArray();

			Assert.Equal(2, characters.Length);
			Assert.All(characters, c => Assert.Equal(0x11223344, (int)c.GetType().GetField("color", flags).GetValue(c)));
		}

		[Fact]
		public void AShadowChangeReachesTheCharacters_AndDisposeFreesThem()
		{
			var desc = new Paragraph.Desc();
			desc.font.Set("DejaVu Sans", 20f);
			desc.str = "ab";
			desc.w = 1000f;
			var paragraph = new Paragraph();
			paragraph.Setup(desc);
			// Setup is called a second time with only the shadow colour changed, so the change
			// must reach characters that already exist.
			desc.shadow_color = 0x55;
			paragraph.Setup(desc);
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			var characters = ((IList)typeof(Paragraph).GetField("character", flags).GetValue(paragraph)).Cast<object>().ToArray();

			// The character info keeps the shadow colour in its index field.
			Assert.All(characters, c =>
			{
				var info = c.GetType().GetField("info", flags).GetValue(c);
				Assert.Equal(0x55, (int)info.GetType().GetField("index").GetValue(info));
			});
			paragraph.Dispose();
			Assert.All(characters, c =>
			{
				var resource = c.GetType().GetField("resource", flags).GetValue(c);
				// After Dispose, every character's texture surface must report that it has been
				// disposed.
				Assert.True(((Surface)resource.GetType().GetField("tex").GetValue(resource)).isDisposed);
			});
		}

		[Fact]
		public void ANullStringMakesNoCharacters()
		{
			Assert.Empty(Layout(null, 1000f, Paragraph.ALIGN.MIN, Paragraph.ALIGN.MIN));
		}

		[Fact]
		public void AFontSettingCopyTakesTheSize_AndDisposingTwiceIsSafe()
		{
			var source = new FontSetting();
			source.Set("DejaVu Sans", 20f);
			var copy = new FontSetting();
			copy.Set("DejaVu Sans", 10f);
			// op_Assign takes the size from the source, so the copy reports 20 rather than its own
			// 10; the second Dispose must not throw.
			copy.op_Assign(source);

			Assert.Equal(20f, copy.GetSize());
			copy.Dispose();
			copy.Dispose();
		}
	}
}
