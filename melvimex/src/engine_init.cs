using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;


//******************************************************************************
//
// コア(エンジン) : 初期化とプラグインのロード
//
//******************************************************************************

namespace melvimex
{
	public sealed partial class Engine
	{
		/// <summary>
		/// エンジンを初期化する
		/// </summary>
		/// <param name="parent_hwnd">描画デバイスとサウンドを結び付けるウィンドウのハンドル</param>
		/// <param name="cash_dir">プロキシファイルのキャッシュフォルダ（無ければ作る）</param>
		public static unsafe void Initialize(IntPtr parent_hwnd, string cash_dir)
		{
			fileSourceFactories = new List<FileSourcePluginFactory>();
			effectFactories = new List<EffectPluginFactory>();
			captorFactories = new List<CaptorPluginFactory>();
			pluginAssemblies = new List<Assembly>();
			deviceLock = new object();
			forceFallBackExtensions = new List<string>();

			CultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
			Directory.CreateDirectory(cash_dir);
			setCashDir(cash_dir);
			parentHwnd = parent_hwnd;

			// The shaders and textures below need the device, so it is created first.
			Drawing.Initialize(parentHwnd);
			InitializeShaders();

			soundOutModule = new SoundOutDevice((HWND*)parentHwnd.ToPointer());
			soundOutModule.setAudioSetting(new AudioSetting()
			{
				bitPerSample = BitPerSample, numChannels = NumChannels, samplesPerSec = SamplesPerSec
			});

			UpdatePluginLists();
		}

		/// <summary>
		/// プラグインフォルダのアセンブリ (*.dll) を pluginAssemblies に読み込む
		/// </summary>
		private static void LoadPluginAssemblies()
		{
			// Cleared first so that reloading does not list an assembly twice.
			pluginAssemblies.Clear();
			string dir = getPluginDirPath();
			if (!Directory.Exists(dir))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(dir, "*.dll"))
			{
				// A file that is not a .NET assembly is skipped, as a bad plugin type is.
				try
				{
					Assembly assembly = Assembly.LoadFrom(file);
					pluginAssemblies.Add(assembly);
					Debug.Log(" " + assembly.FullName);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
