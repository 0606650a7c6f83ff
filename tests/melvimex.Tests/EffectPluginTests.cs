/*
 * Checks that the plugin assembly ships what the effects load at run time: icon and XAML manifest
 * resources under the exact names asked for, and the Brightness and ColorChange shader files
 * beside the assembly.
 */
using System.IO;
using System.Reflection;
using Xunit;

namespace melvimex.Tests
{
	public class EffectPluginTests
	{
		// CreateIcon of each effect reads these manifest names from the plugin assembly.
		[Fact]
		public void IconsAreEmbeddedUnderTheNamesCreateIconReads()
		{
			// Loading by simple name needs melvimex.plugins to be found from the test run's own
			// probing path.
			Assembly plugins = Assembly.Load("melvimex.plugins");
			string[] names = { "Blur.xaml", "Brightness.xaml", "brightness.png", "ColorChange.xaml", "color_change.png",
				"Clipping.xaml", "Clipping.png", "Edge.xaml", "edge_icon.png", "Threshold.xaml",
				"Particle.xaml", "decosta.png", "Text.xaml", "TextFrame.xaml", "text.png" };
			foreach (string name in names)
				Assert.NotNull(plugins.GetManifestResourceStream(name));
		}

		// Brightness and ColorChange load plugins\*.fx beside the plugin assembly and set these floats.
		[Fact]
		public void ShadersShipBesideThePluginsWithTheFloatsTheEffectsSet()
		{
			// CodeBase is a URI, and LocalPath turns it into a file path whose directory holds the
			// .fx files.
			string dir = Path.GetDirectoryName(new System.Uri(Assembly.Load("melvimex.plugins").CodeBase).LocalPath);
			string brightness = File.ReadAllText(Path.Combine(dir, "Brightness.fx"));
			string colorChange = File.ReadAllText(Path.Combine(dir, "ColorChange.fx"));
			// These are plain substring checks, so a declaration with other spacing between type
			// and name would fail them.
			Assert.Contains("float contrast", brightness);
			Assert.Contains("float bias", brightness);
			Assert.Contains("float hue", colorChange);
			Assert.Contains("float saturation", colorChange);
			Assert.Contains("float value", colorChange);
		}
	}
}
