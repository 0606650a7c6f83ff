/*
 * Round-trips every value of the four shake-mode enums through the list keys used by the ink
 * property settings, and checks the template list edits against a copy of the shipped list placed
 * in a temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace melvimex.Tests
{
	// The stroke collections are WPF ink types (PresentationCore), which Mono lacks; only the
	// shake-mode list keys run here.
	public class InkTests
	{
		[Fact]
		public void ShakeModeListKeysReadBackAsTheirModes()
		{
			// One list entry per enum value, and a mode converted to its key and back gives the
			// same mode, so no two modes share a key.
			Assert.Equal(Enum.GetValues(typeof(StrokeMotionShakeMode)).Length, DigitalInkPropertySetting.makeListFromMotionShakeMode().Count);
			foreach (StrokeMotionShakeMode mode in Enum.GetValues(typeof(StrokeMotionShakeMode)))
				Assert.Equal(mode, DigitalInkPropertySetting.convListKeyToMotionShakeMode(DigitalInkPropertySetting.convMotionShakeModeToListKey(mode)));

			Assert.Equal(Enum.GetValues(typeof(StrokeMovementShakeMode)).Length, DigitalInkPropertySetting.makeListFromMovementShakeMode().Count);
			foreach (StrokeMovementShakeMode mode in Enum.GetValues(typeof(StrokeMovementShakeMode)))
				Assert.Equal(mode, DigitalInkPropertySetting.convListKeyToMovementShakeMode(DigitalInkPropertySetting.convMovementShakeModeToListKey(mode)));

			Assert.Equal(Enum.GetValues(typeof(StrokeColorShakeMode)).Length, DigitalInkPropertySetting.makeListFromColorShakeMode().Count);
			foreach (StrokeColorShakeMode mode in Enum.GetValues(typeof(StrokeColorShakeMode)))
				Assert.Equal(mode, DigitalInkPropertySetting.convListKeyToColorShakeMode(DigitalInkPropertySetting.convColorShakeModeToListKey(mode)));

			Assert.Equal(Enum.GetValues(typeof(StrokeBlinkShakeMode)).Length, DigitalInkPropertySetting.makeListFromBlinkShakeMode().Count);
			foreach (StrokeBlinkShakeMode mode in Enum.GetValues(typeof(StrokeBlinkShakeMode)))
				Assert.Equal(mode, DigitalInkPropertySetting.convListKeyToBlinkShakeMode(DigitalInkPropertySetting.convBlinkShakeModeToListKey(mode)));

			// an unknown key falls back to None
			Assert.Equal(StrokeMotionShakeMode.None, DigitalInkPropertySetting.convListKeyToMotionShakeMode("99"));
		}

		[Fact]
		public void TemplateListIsReadFromTheShippedOneAndEdited()
		{
			// The user's copy of the shipped list; the engine copies it from beside its assembly,
			// which xunit shadow-copies, so the test puts it in place.
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(dir + "TextEffectTemplates");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TextEffectTemplates", "ls.tfinf"), Path.Combine(dir, "TextEffectTemplates", "ls.tfinf"));
			// Loading from the temporary folder makes the edits below act on that copy rather than
			// on the shipped file.
			TextTemplateSetting.LoadTextEffectTemplates(dir, false);

			string shipped = TextTemplateSetting.noBackgroundTemplateName;
			Assert.False(TextTemplateSetting.EditTextEffectTemplates(null, shipped));	// already listed
			// Trace of EditTextEffectTemplates(old, new): adding the shipped name fails while it
			// is listed; renaming it to "mine.xaml" succeeds; removing it (new is null) then fails
			// because it is gone; and adding it back succeeds.
			Assert.True(TextTemplateSetting.EditTextEffectTemplates(shipped, "mine.xaml"));
			Assert.False(TextTemplateSetting.EditTextEffectTemplates(shipped, null));
			Assert.True(TextTemplateSetting.EditTextEffectTemplates(null, shipped));
			Directory.Delete(dir, true);
		}
	}
}
