/*
 * Exercises the static Engine facade: effect lookup by code, size and frame-rate limits, folders
 * derived from the engine assembly's location, cache-file naming, managed-to-native string
 * conversion, routing of sound calls to an output module and the integrated codec switches.
 * Several tests replace private static fields (the effect factory list, the sound module, the
 * codec flag) by reflection and reset them in a finally block. These fields are shared by every
 * test in the process, so a left-over value would change the results of the other tests.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace melvimex.Tests
{
	public unsafe class EngineTests
	{
		/// <summary>
		/// A minimal effect whose only real content is the code set in its constructor, so a
		/// factory built from its type can be matched against the string passed to
		/// CreateEffectElement.
		/// </summary>
		class CodeEffect : EffectElement
		{
			public CodeEffect() { Info.CharCode = "Test.Code"; }
			public override bool OnDraw(Texture input, TargetTexture output, DrawSchedule info) { return true; }
			public override void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting) { }
			public override void OnClearInstanceResource() { }
			public override object deepCopy() { return null; }
		}

		[Fact]
		public void EffectIsCreatedByItsCharCode()
		{
			FieldInfo field = typeof(Engine).GetField("effectFactories", BindingFlags.NonPublic | BindingFlags.Static);
			// The factory list is replaced by one holding only this effect's factory, so
			// "Test.Code" has exactly one match and any other code finds none and yields null.
			field.SetValue(null, new List<EffectPluginFactory> { global::Module1.CreateEffectPluginFactory(typeof(CodeEffect).Assembly, typeof(CodeEffect)) });
			try
			{
				Assert.IsType<CodeEffect>(Engine.CreateEffectElement("Test.Code"));
				Assert.Null(Engine.CreateEffectElement("Test.Other"));
			}
			finally
			{
				// Clearing the list again keeps the test effect from being found by later tests.
				field.SetValue(null, null);
			}
		}

		[Fact]
		public void LimitsAcceptOnlyTheSupportedRange()
		{
			// Accepting 1 and 2048 and rejecting 0 and 2049 pins the valid size range to 1 through
			// 2048 inclusive; the frame rate must be a whole number, so 60.5 and NaN both fail.
			Assert.True(Engine.ValidWidth(1));
			Assert.True(Engine.ValidWidth(2048));
			Assert.False(Engine.ValidWidth(0));
			Assert.False(Engine.ValidWidth(2049));
			Assert.True(Engine.ValidHeight(2048));
			Assert.False(Engine.ValidHeight(-1));
			Assert.True(Engine.ValidFPS(60));
			Assert.False(Engine.ValidFPS(60.5));
			Assert.False(Engine.ValidFPS(double.NaN));
		}

		[Fact]
		public void PathsLieBesideTheEngineAssembly()
		{
			string exe_dir = Path.GetDirectoryName(typeof(Engine).Assembly.Location);
			Assert.Equal(exe_dir, Engine.getExeDirPath());
			// The plugin and codec folders are the executable folder joined with a literal
			// backslash and a trailing one, so these two do not follow the platform separator,
			// unlike the cache path below.
			Assert.Equal(exe_dir + "\\plugins\\", Engine.getPluginDirPath());
			Assert.Equal(exe_dir + "\\DravoNia.Codec\\", Engine.getCodecDirPath());
		}

		[Fact]
		public void CachePathHashesTheLowerCasedSourcePath()
		{
			// The cache folder is set first because getCashFilePath prefixes it with the platform
			// separator. The two expected names show that the upper-case path hashes as its
			// lower-case form, that a JPEG source keeps a jpg extension and that a GIF source is
			// cached as png.
			Engine.setCashDir("cache");
			string dir = "cache" + Path.DirectorySeparatorChar;
			// md5 of "c:\movies\photo.jpeg" and of "c:\movies\clip.gif"
			Assert.Equal(dir + "2a0de9eddc746b5628a369d8d8c30628.dravonia.jpg", Engine.getCashFilePath("C:\\Movies\\Photo.JPEG"));
			Assert.Equal(dir + "da8643db46d823c9e918cc0a96cb1ae6.dravonia.png", Engine.getCashFilePath("c:\\movies\\clip.gif"));
			// Paths differing only in non-ASCII characters get their own entries.
			Assert.NotEqual(Engine.getCashFilePath("c:\\movies\\\u6d77.jpg"), Engine.getCashFilePath("c:\\movies\\\u5c71.jpg"));
		}

		[Fact]
		public void NativeStringsHoldTheConvertedText()
		{
			NativeString s;
			// String2string fills the native struct in place through its address; reading size
			// units from ptr must give back exactly the text, with no terminator counted.
			Engine.String2string(&s, "movie.mp4");
			Assert.Equal("movie.mp4", new string(s.ptr, 0, s.size));
			NativeWideString w;
			// Non-ASCII text is used so a conversion that narrowed the characters would show up as
			// a mismatch.
			Engine.String2wstring(&w, "動画.mp4");
			Assert.Equal("動画.mp4", new string(w.ptr, 0, w.size));
		}

		[Fact]
		public void SoundGoesThroughTheSoundModule()
		{
			FieldInfo field = typeof(Engine).GetField("soundOutModule", BindingFlags.NonPublic | BindingFlags.Static);
			SoundOutDevice device = new SoundOutDevice(null);
			// The device gets a 48 kHz, 6-channel, 24-bit setting, different from the fallback
			// checked in the last test, so getSoundOutAudioSetting can be seen to report the
			// module's own setting.
			device.setAudioSetting(new AudioSetting { samplesPerSec = 48000, numChannels = 6, bitPerSample = 24 });
			field.SetValue(null, device);
			try
			{
				object graph = new object();
				AudioPacket packet = new AudioPacket(4, 2, 48000);
				Engine.soundStart(graph);
				Assert.Same(graph, device.playingGraph);
				Engine.soundOut(graph, packet);
				// A null packet sent after a real one must not replace it as the last packet.
				Engine.soundOut(graph, null);
				Assert.Same(packet, device.lastPacket);
				// Reset clears the last packet while the graph is still playing; only soundStop
				// clears the playing graph.
				Engine.soundReset(graph);
				Assert.Null(device.lastPacket);
				Assert.Equal(48000, Engine.getSoundOutAudioSetting().samplesPerSec);
				Engine.soundStop(graph);
				Assert.Null(device.playingGraph);
			}
			finally
			{
				field.SetValue(null, null);
			}
		}

		[Fact]
		public void IntegratedDecodeNeedsTheCodecsAndFollowsItsSwitch()
		{
			// No DravoNia.Codec folder beside the tests: the bundled codecs are off.
			Assert.Equal(IntegratedCodecManager.DecodeMode.Disabled, IntegratedCodecManager.decodeMode);
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Haali\\Matroska Splitter"))
			{
				Assert.Equal(0, key.GetValue("ui.trayicon"));
			}
			FieldInfo field = typeof(IntegratedCodecManager).GetField("use_integrated_codec", BindingFlags.NonPublic | BindingFlags.Static);
			// With the private flag forced on, disableIntegratedDecode(false) reaches Full
			// decoding; passing true then turns only decoding off, while encoding stays Full.
			field.SetValue(null, true);
			try
			{
				IntegratedCodecManager.disableIntegratedDecode(false);
				Assert.Equal(IntegratedCodecManager.DecodeMode.Full, IntegratedCodecManager.decodeMode);
				IntegratedCodecManager.disableIntegratedDecode(true);
				Assert.Equal(IntegratedCodecManager.DecodeMode.Disabled, IntegratedCodecManager.decodeMode);
				Assert.Equal(IntegratedCodecManager.EncodeMode.Full, IntegratedCodecManager.encodeMode);
			}
			finally
			{
				field.SetValue(null, false);
				// Re-applying the switch after restoring the flag recomputes the modes from the
				// restored flag for the other tests.
				IntegratedCodecManager.disableIntegratedDecode(false);
			}
		}

		[Fact]
		public void SoundSettingWithoutModuleIsCdQuality()
		{
			// This fallback of 44100 Hz, 16-bit stereo is returned only while no sound module is
			// set, which the finally block of the sound test restores.
			AudioSetting setting = Engine.getSoundOutAudioSetting();
			Assert.Equal(44100, setting.samplesPerSec);
			Assert.Equal(16, setting.bitPerSample);
			Assert.Equal(2, setting.numChannels);
		}
	}
}
