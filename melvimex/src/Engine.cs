/*
 * Central static hub of the engine: it builds the GPU shader programs and colour-conversion
 * tables, discovers plugin factories in the plugin assemblies, and creates graphs, file sources,
 * effects and capture graphs from them. UpdatePluginLists must run before the Create methods,
 * because it fills the three factory lists and builds the plugin resource that CreateGraph
 * attaches to each new Graph. One monitor object serializes device access through Lock, Unlock and
 * verifyDevice. Sound calls go to an optional output module and do nothing when it is absent.
 * Helpers validate sizes and frame rates, resolve fallback file types and map source paths to
 * hashed cache file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;


//******************************************************************************
//
// コア(エンジン) : クラス定義
//
// ※ プラグインを管理するので、Assemblyを参照しています。
//
//******************************************************************************

namespace melvimex
{

	//==========================================================================
	// エンジン
	//==========================================================================

	public sealed partial class Engine
	{
		/// <summary>
		/// Plain holder pairing a name and a text with an integer value.
		/// </summary>
		public class NamedEntry{public string Name;public string Text;public int Value;}
		/// <summary>
		/// Candidate file-source factories. LoadPluginFactories clears and refills this list in
		/// place and CreateFileSourceElement filters it by extension, so the list must exist before
		/// either runs.
		/// </summary>
		private static List<FileSourcePluginFactory> fileSourceFactories;
		/// <summary>
		/// Effect factories, searched by exact charCode in CreateEffectElement.
		/// </summary>
		private static List<EffectPluginFactory> effectFactories;
		/// <summary>
		/// Capture factories, tried in list order by CreateCaptureGraph until one yields a source.
		/// </summary>
		private static List<CaptorPluginFactory> captorFactories;
		/// <summary>
		/// Assemblies scanned by every LoadPluginFactories overload; LoadPluginAssemblies fills it
		/// first inside UpdatePluginLists.
		/// </summary>
		private static List<Assembly> pluginAssemblies;
		public static bool needConvertingDurationForNoMovieSource;
		/// <summary>
		/// Rebuilt at the end of UpdatePluginLists from a fresh Graph and handed to each graph made
		/// by CreateGraph, so graphs created before a later refresh were given the older object.
		/// </summary>
		private static PluginResource pluginResource;
		/// <summary>
		/// Monitor object shared by Lock, Unlock and verifyDevice; every Monitor.Enter on it must
		/// be paired with an Exit on the same thread.
		/// </summary>
		private static object deviceLock;
		/// <summary>
		/// Zero handle set by the static constructor; getParentHWND returns it as is.
		/// </summary>
		private static IntPtr parentHwnd;
		/// <summary>
		/// Optional sound output. When it is null, every sound method here does nothing and
		/// getSoundOutAudioSetting falls back to fixed defaults.
		/// </summary>
		private static SoundOutModule soundOutModule;

        /// <summary>
        /// Sets the default limits before first use: input sizes from 0 to 2048 in each direction,
        /// frame rates from 1 to 60, and audio defaults of 44100 Hz, 16 bits, 2 channels, and 6
        /// channels for the 5.1 layout.
        /// </summary>
        static Engine ()
        {
            NumChannels5p1 = 6;
            NumChannels = 2;
            BitPerSample = 16;
            SamplesPerSec = 44100;
            ResolutionMaxHeight = 2048;
            ResolutionMinHeight = 0;
            ResolutionMaxWidth = 2048;
            ResolutionMinWidth = 0;
            // new IntPtr() equals IntPtr.Zero, so no parent window handle is set here.
            parentHwnd = new IntPtr();
            needConvertingDurationForNoMovieSource = false;
            FrameRateMinFPS = 1;
            FrameRateMaxFPS = 60;
        }

		/// <summary>
		/// Holds lower-cased extensions that are compared with Path.GetExtension, so an entry
		/// matches only when it carries the leading dot, e.g. ".avi".
		/// </summary>
		private static List<string> forceFallBackExtensions;
		/// <summary>
		/// Cache folder prefix used by getCashFilePath; null until setCashDir is called.
		/// </summary>
		private static string cashDir;
		public static System.Globalization.CultureInfo CultureInfo; //文字列コンバート時のカルチャ情報
		//--------------------------------------------------------------------------

		public static int ResolutionMinWidth; //入力解像度幅（最小値）
		/// <summary>
		/// These size limits are public settings; ValidWidth and ValidHeight use their own fixed
		/// 1..2048 range rather than reading them.
		/// </summary>
		public static int ResolutionMaxWidth; //入力解像度幅（最大値）

		public static int ResolutionMinHeight; //入力解像度高（最小値）
		public static int ResolutionMaxHeight; //入力解像度高（最大値）

		/// <summary>
		/// ValidFPS reads these two bounds on every call, so changing them changes which rates
		/// pass; both ends are inclusive.
		/// </summary>
		public static double FrameRateMinFPS; //フレームレート設定最小値
		public static double FrameRateMaxFPS; //フレームレート設定最大値
		//==========================================================================

		public static int SamplesPerSec; //サンプリングレート（Hz）のデフォルト値設定用
		public static int BitPerSample; //サンプルビット数のデフォルト値設定用
		public static int NumChannels; //動画フォルダチャンネル数デフォルト値ステレオ
		public static int NumChannels5p1; //動画フォルダチャンネル数デフォルト値5.1ch

		//==========================================================================

		public static bool deauthorizePenPressure;

		//==========================================================================

		public static TextureFromResource logoTexture;
		public static TextureFromResource logoSmallTexture;

		public static PixelShader psRGBtoY;
		public static PixelShader psRGBtoUV;

		public static PixelShader psYV12toRGB;
		public static PixelShader psYV12toRGBInterlace;
		public static PixelShader psNV12toRGB;
		/// <summary>
		/// Colour-space tables. The BT601 and BT709 tables for each format share one layout, so a
		/// caller can swap one for the other.
		/// </summary>
		public static List<Vector4> psYV12toRGBConstantsBT601;
		public static List<Vector4> psYV12toRGBConstantsBT709;

		public static PixelShader psYUY2toRGB;
		public static StaticTexture psYUY2toRGBMask;
		public static List<Vector4> psYUY2toRGBConstantsBT601;
		public static List<Vector4> psYUY2toRGBConstantsBT709;

		public static PixelShader colorMask;
		public static PixelShader invColorMask;

		public static PixelShader deinterlacePS;
		public static VertexShader deinterlaceVS;
		public static VertexShader vertexColorShader;

		/// <summary>
		/// Creates every texture, shader and table held in the static fields above. Each shader is
		/// built from assembly source text, and the YUY2 path also builds a column-mask texture
		/// from native memory.
		/// </summary>
		private static unsafe void InitializeShaders ()
		{
			logoTexture = new TextureFromResource(104);
			logoSmallTexture = new TextureFromResource(105);

			// Samples four texels at t0 shifted by c0..c3 and takes the dot product of each with
			// c4. The four results go into the b, g, r and a of one output pixel, and c5 is then
			// added with saturation, so one output texel packs values from four source pixels.
			psRGBtoY = new PixelShader(
"   ps_2_0                                                   \n" + 
"                                                                                 \n" + 
"                        dcl_2d    s0                                             \n" + 
"                        dcl       t0.xy                                          \n" + 
"                                                                                 \n" + 
"                        add       r0.xy, t0, c0                                  \n" + 
"                        add       r1.xy, t0, c1                                  \n" + 
"                        add       r2.xy, t0, c2                                  \n" + 
"                        add       r3.xy, t0, c3                                  \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"                        texld     r4, r0, s0                                     \n" + 
"                        texld     r5, r1, s0                                     \n" + 
"                        texld     r6, r2, s0                                     \n" + 
"                        texld     r7, r3, s0                                     \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"                        dp3       r8.b, r4, c4                                   \n" + 
"                        dp3       r8.g, r5, c4                                   \n" + 
"                        dp3       r8.r, r6, c4                                   \n" + 
"                        dp3       r8.a, r7, c4                                   \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"                        add_sat   r8, r8, c5                                   \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"                        mov       oC0, r8                                        \n" +

"                    ");

			// Same program text as psRGBtoY; what it computes depends only on the c0..c5 values
			// set when it is used.
			psRGBtoUV = new PixelShader(
"   ps_2_0                                                   \n" + 
"                                                                                 \n" + 
"                        dcl_2d    s0                                             \n" + 
"                        dcl       t0.xy                                          \n" + 
"                                                                                 \n" + 
"                        add       r0.xy, t0, c0                                  \n" + 
"                        add       r1.xy, t0, c1                                  \n" + 
"                        add       r2.xy, t0, c2                                  \n" + 
"                        add       r3.xy, t0, c3                                  \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"                        texld     r4, r0, s0                                     \n" + 
"                        texld     r5, r1, s0                                     \n" + 
"                        texld     r6, r2, s0                                     \n" + 
"                        texld     r7, r3, s0                                     \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"                        dp3       r8.b, r4, c4                                   \n" + 
"                        dp3       r8.g, r5, c4                                   \n" + 
"                        dp3       r8.r, r6, c4                                   \n" + 
"                        dp3       r8.a, r7, c4                                   \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"                        add_sat   r8, r8, c5                                  \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"                        mov       oC0, r8                                        \n" +

"                    ");

			// lrp gives r0.r*t2 + (1-r0.r)*t1 per channel, so the mask's red channel chooses
			// between the two images. Red 1 gives t2, red 0 gives t1, and 0.25 gives a 25/75
			// blend.
			colorMask = new PixelShader(
"   ps_1_4                                                      \n" + 
"                                                                                    \n" +
"\t\t\t\t\t\ttexld\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\ttexld\tr1, t1\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\ttexld\tr2, t2\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tlrp\t\t\tr0, r0.r, r2, r1\t\t\t\t\t\t\t\t\n" +

"                    ");

			// Same blend with the weight inverted to 1-r0.r, so where colorMask shows t2 this
			// shader shows t1.
			invColorMask = new PixelShader(
"   ps_1_4                                                      \n" + 
"                                                                                    \n" +
"\t\t\t\t\t\ttexld\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\ttexld\tr1, t1\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\ttexld\tr2, t2\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tlrp\t\t\tr0, 1-r0.r, r2, r1\t\t\t\t\t\t\t\t\n" +

"                    ");

            // Blends the pixels above and below (t1, t2) with weight c0. cnd then keeps that blend
            // only where the mask texture t3 is above 0.5 and keeps the original pixel elsewhere,
            // so the mask decides which lines are rebuilt.
            deinterlacePS = new PixelShader("\tps_1_4\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\ttexld\t\tr0, t0\t;自ピクセルロード\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\ttexld\t\tr1, t1\t;一つ上のピクセルロード\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\ttexld\t\tr2, t2\t;一つ下のピクセルロード\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\ttexld\t\tr3, t3\t;マスク用のテクスチャロード\t\t\t\t\t\n" +
"\t\t\t\t\t\t\tlrp\t\t\tr4, c0, r1, r2 ;上下ピクセルの平均\t\t\t\t\t\n" +
"\t\t\t\t\t\t\tcnd\t\t\tr0, r3, r4, r0 ;偶数ラインだけ\t\n" +
"\t\t\t\t\t");

			// Transforms the position by the 4x4 matrix in c0..c3 and emits four texture
			// coordinates, each shifted by one of c4..c7, which feed the four texld reads of
			// deinterlacePS.
			deinterlaceVS = new VertexShader(
"\tvs_1_1\t\t\t\t\t\t\t\t\t\t\t\t\n" + 
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t; どの入力レジスタを使用するか宣言\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\tdcl_position\tv0\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\tdcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t; 座標を計算\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\tm4x4\t\t\toPos, v0, c0\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t; それぞれテクスチャーの位置をずらして出力\t\t\t\n" +
"\t\t\t\t\t\t\t\tadd\t\t\t\toT0.xy, v1, c4\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\tadd\t\t\t\toT1.xy, v1, c5\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\tadd\t\t\t\toT2.xy, v1, c6\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\tadd\t\t\t\toT3.xy, v1, c7\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t");

			// The position matrix starts at c1 (m4x4 reads c1..c4) because c0 carries the colour
			// written to every vertex's diffuse output; the texture coordinate passes through
			// unchanged.
			vertexColorShader = new VertexShader(
"\tvs.1.1\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   ; どの入力レジスタを使用するか宣言\t\t\t\t\t\t\t\n" +
"\t\t\t\t   dcl_position\tv0\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   dcl_texcoord\tv1\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   ; 座標を代入\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   m4x4\t\t\t\toPos, v0, c1\t\t\t\t\t\n" +
"\t\t\t\t   mov\t\t\t\toT0,  v1\t\t\t\t\t\t\n" +
"\t\t\t\t   \t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t   ; vertex color を入れ替える\t\t\t\t\t\t\t\n" +
"\t\t\t\t   mov\t\t\t\toD0, c0\t\t\t\t\t\t\t\n" +
"        ");

			// Reads Y, U and V from three single-channel planes and subtracts the offsets in c3.
			// R, G and B are dot products with rows c0..c2, dp3_x2 doubles each result, and alpha
			// is forced to 1 from c4.
			psYV12toRGB = new PixelShader(
 "   ps.1.4\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\tdef\tc4, 0.0f, 0.0f, 0.0f, 1.0f\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\ttexld\tr0, t0\t; y\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\ttexld\tr1, t1\t; u\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\ttexld\tr2, t2\t; v\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t; combine to pixel\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\tsub r3.r, r0.r, c3.r\t\t; (y- 16)->r\t\t\t\n" +
 "\t\t\t\t\t\t\tsub r3.g, r1.r, c3.g\t\t; (u-127)->g\t\t\t\n" +
 "\t\t\t\t\t\t\tsub r3.b, r2.r, c3.b\t\t; (v-127)->b\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t; yuv -> rgb\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\tdp3_x2\tr0.r, c0, r3\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\tdp3_x2\tr0.g, c1, r3\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\tdp3_x2\tr0.b, c2, r3\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\tmov\tr0.a, c4.a\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t");

			// NV12 keeps U and V interleaved in one two-channel plane (t1): U is its first channel,
			// read as r, and V its second, read as a. The constants are psYV12toRGB's.
			psNV12toRGB = new PixelShader(
 "   ps.1.4\n" +
 "\tdef\tc4, 0.0f, 0.0f, 0.0f, 1.0f\n" +
 "\ttexld\tr0, t0\t; y\n" +
 "\ttexld\tr1, t1\t; uv\n" +
 "\tsub r3.r, r0.r, c3.r\t\t; (y- 16)->r\n" +
 "\tsub r3.g, r1.r, c3.g\t\t; (u-127)->g\n" +
 "\tsub r3.b, r1.a, c3.b\t\t; (v-127)->b\n" +
 "\tdp3_x2\tr0.r, c0, r3\n" +
 "\tdp3_x2\tr0.g, c1, r3\n" +
 "\tdp3_x2\tr0.b, c2, r3\n" +
 "\tmov\tr0.a, c4.a\n");

			// Same conversion as psYV12toRGB, but chroma is read at a shifted position per pixel.
			// s0 and s1 are mapped from 0..1 to -1..1 by (x-0.5)*2. cmp takes offset c4 where the
			// switcher is at least 0 and zero (c8) elsewhere, and the sign flips it. Only U and V
			// use the shifted coordinate; Y uses t0. Here c4 is an offset rather than the alpha
			// constant, and the later mul by c7 does the doubling instead of dp3_x2.
			psYV12toRGBInterlace = new PixelShader(
"   ps_2_0                                                  \n" +
"                                                                                \n" +
"\t\t\t\t\t\tdef\tc5, 0.0f, 0.0f, 0.0f, 1.0f  \t\t\t\t\t\t\n" +
"\t\t\t\t\t\tdef\tc6, 0.5f, 0.5f, 0.5f, 0.5f  \t\t\t\t\t\t\n" +
"\t\t\t\t\t\tdef\tc7, 2.0f, 2.0f, 2.0f, 2.0f  \t\t\t\t\t\t\n" +
"\t\t\t\t\t\tdef\tc8, 0.0f, 0.0f, 0.0f, 0.0f\t\t\t ; offset 0 \t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"                        dcl_2d    s0                                            \n" +  
"                        dcl_2d    s1                                            \n" +  
"                        dcl_2d    s2                                            \n" +  
"                        dcl_2d    s3                                            \n" +  
"                        dcl_2d    s4                                            \n" +  
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +  
"                        dcl       t0.xy         ; uv                            \n" +
"                                                                                \n" +
"                        ; Calc Offset                                           \n" +
"                        texld     r0, t0, s0    ; load offset switcher          \n" +
"                        texld     r1, t0, s1    ; load sign                     \n" +
"                                                                                \n" +
"                        sub       r0, r0, c6    ; 0,1 to -1,1                   \n" +
"                        mul       r0, r0, c7    ; 0,1 to -1,1                   \n" +
"                                                                                \n" +
"                        sub       r1, r1, c6    ; 0,1 to -1,1                   \n" +
"                        mul       r1, r1, c7    ; 0,1 to -1,1                   \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tmov       r3, c4\t\t  ;\tavoid constants read by instruction 1 per inst \n" +
"                        cmp       r2, r0, r3, c8  ; set offset                  \n" +
"\t\t\t\t\t\tmul\t\t  r2, r1, r2\t  ; offset * sign\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tadd\t\t  r0.xy, t0, r2   ; offseted uv value\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"                        ; YV12 to RGB                                           \n" +
"                        texld     r1, t0, s2    ; y                             \n" +
"                        texld     r2, r0, s3    ; u                             \n" +
"                        texld     r3, r0, s4    ; v                             \n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tsub r4.r, r1.r, c3.r\t\t; (y- 16)->r\t\t\t\n" +
"\t\t\t\t\t\tsub r4.g, r2.r, c3.g\t\t; (u-127)->g\t\t\t\n" +
"\t\t\t\t\t\tsub r4.b, r3.r, c3.b\t\t; (v-127)->b\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t; yuv -> rgb\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tdp3\tr0.r, c0, r4\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tdp3\tr0.g, c1, r4\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tdp3\tr0.b, c2, r4\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tmul r0, r0, c7\t\t; x2\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\tmov\t     r0.a, c5.a\t\t\t\t\t\t\t\t\t\n" +
"\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
"                        mov      oC0, r0                                    \n" +

"                    ");

			// Four vectors laid out like the shaders' c0..c3. The first three are coefficient rows
			// stored at half value, so the dp3_x2 doubling restores them while each stays within
			// -1..1: 0.701 becomes 1.402 and 0.886 becomes 1.772. The last is an offset row of 0,
			// 0.5, 0.5.
			psYV12toRGBConstantsBT601 = new List<Vector4>();
			psYV12toRGBConstantsBT601.Add(new Vector4(0.5f, 0.000f, 0.701f, 0.0f));
			psYV12toRGBConstantsBT601.Add(new Vector4(0.5f, -0.172f, -0.357f, 0.0f));
			psYV12toRGBConstantsBT601.Add(new Vector4(0.5f, 0.886f, 0.000f, 0.0f));
			psYV12toRGBConstantsBT601.Add(new Vector4(0.0f, 0.500f, 0.500f, 0.0f));

			// Same layout with BT.709 coefficients; the Y weight and the offsets match the BT601
			// table, and only the chroma weights differ.
			psYV12toRGBConstantsBT709 = new List<Vector4>();
			psYV12toRGBConstantsBT709.Add(new Vector4(0.5f, 0.000f, 0.7875f, 0.0f));
			psYV12toRGBConstantsBT709.Add(new Vector4(0.5f, -0.0935f, -0.2339f, 0.0f));
			psYV12toRGBConstantsBT709.Add(new Vector4(0.5f, 0.9254f, 0.000f, 0.0f));
			psYV12toRGBConstantsBT709.Add(new Vector4(0.0f, 0.500f, 0.500f, 0.0f));

			// Loads a packed texel (t0) and the column mask (t1), then subtracts c3. cnd builds
			// each row from c0..c2 where the mask component exceeds 0.5 and from c4 elsewhere, so
			// even and odd columns pick different weights before dp4_x2 forms R, G and B.
			psYUY2toRGB = new PixelShader(
			 "    ps.1.4\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t def\tc4, 0.0f, 0.0f, 0.0f, 1.0f\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t texld\tr0, t0\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t texld\tr1, t1\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t sub\tr5, r0, c3\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t cnd\tr2, r1, c0, c4\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t cnd\tr3, r1, c1, c4\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t cnd\tr4, r1, c2, c4\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t dp4_x2\tr0.ra, r2, r5\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t dp4_x2\tr0.ga, r3, r5\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t dp4_x2\tr0.ba, r4, r5\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t mov\tr0.a, c4.a\t\t\t\t\t\t\t\t\t\t\n" +
 "\t\t\t\t\t\t\t ");

			// 1024 pairs of 32-bit values, 8192 bytes in all, give 2048 texels that alternate
			// between the two values column by column.
			void* pMask = global::Module1.malloc(1024*4*2);
			uint *pMaskU = (uint*)pMask;
			for (uint i = 0; i < 1024; ++i) {
				*pMaskU++ = 0xFF00FFFF;
				*pMaskU++ = 0xFFFFFF00;
			}
			// 2048 by 1 texture in A8R8G8B8, with the byte count matching the 1024*4*2 buffer
			// filled above.
			psYUY2toRGBMask = new StaticTexture(
				2048, 1, ColorFmt.A8R8G8B8, 
				pMask, 1024*4*2);
			// The native buffer is freed right after the texture is built; pMask and pMaskU must
			// not be used past this point.
			global::Module1.free(pMask);

			
			// Four-wide rows for dp4. The luma weight 0.5 sits in the first and third slots, and
			// the halved chroma weights of the YV12 table move to the second and fourth, e.g.
			// (0.5, 0, 0.701) becomes (0.5, 0, 0.5, 0.701).
			psYUY2toRGBConstantsBT601 = new List<Vector4>();
			psYUY2toRGBConstantsBT601.Add(new Vector4(0.5f, 0.000f, 0.5f, 0.701f));
			psYUY2toRGBConstantsBT601.Add(new Vector4(0.5f, -0.172f, 0.5f, -0.357f));
			psYUY2toRGBConstantsBT601.Add(new Vector4(0.5f, 0.886f, 0.5f, 0.000f));
			psYUY2toRGBConstantsBT601.Add(new Vector4(0.0f, 0.500f, 0.0f, 0.5f));

			// BT.709 counterpart, with the same slot layout as the BT601 YUY2 table.
			psYUY2toRGBConstantsBT709 = new List<Vector4>();
			psYUY2toRGBConstantsBT709.Add(new Vector4(0.5f, 0.000f, 0.5f, 0.7875f));
			psYUY2toRGBConstantsBT709.Add(new Vector4(0.5f, -0.0935f, 0.5f, -0.2339f));
			psYUY2toRGBConstantsBT709.Add(new Vector4(0.5f, 0.9254f, 0.5f, 0.000f));
			psYUY2toRGBConstantsBT709.Add(new Vector4(0.0f, 0.500f, 0.0f, 0.5f));


		}

		/// <summary>
		/// Fixed to false; the U1 attribute marshals the result as a one-byte bool.
		/// </summary>
		public static bool IsDebugMode
		{
			[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return false;
			}
		}
		//-------------------------------------------------------------------------

		public static void UnInitialize()
		{
			// Releases the sound module first, then Drawing's video data, then the three factory
			// lists. Afterwards the factory fields are null, and methods that read them throw
			// until they are assigned again.
			if (soundOutModule != null) {
				IDisposable h_disposable = soundOutModule as IDisposable;
				if (h_disposable != null) {
					h_disposable.Dispose();				
				}
				soundOutModule = null;
			}
			
			Drawing.UnInitialize(); //ビデオ周辺のデータ破棄        

			if (fileSourceFactories != null)
			{
				IDisposable disposable_1 = fileSourceFactories as IDisposable;
				if (disposable_1 != null)
				{
					disposable_1.Dispose();
				}
				fileSourceFactories = null;
			}
			if (effectFactories != null)
			{
				IDisposable disposable_2 = effectFactories as IDisposable;
				if (disposable_2 != null)
				{
					disposable_2.Dispose();
				}
				effectFactories = null;
			}
			if (captorFactories != null)
			{
				IDisposable disposable_3 = captorFactories as IDisposable;
				if (disposable_3 != null)
				{
					disposable_3.Dispose();
				}
				captorFactories = null;
			}
		}

		/// <summary>
		/// Only a lost device triggers a reset, done under the device lock so no other Lock holder
		/// touches the device meanwhile. Returns the reset result, or true when the device was not
		/// lost.
		/// </summary>
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool verifyDevice()
		{
			bool device_ok = false;
			
			if (Drawing.isDeviceLost())
			{
				try
				{
					Lock();					
					device_ok = Drawing.resetDevice();
				}
				finally
				{
					Monitor.Exit(deviceLock);
				}
			}
			else
			{
				device_ok = true;
			}
			return device_ok;
		}

		/// <summary>
		/// デバイスの消失状態を確認する
		/// </summary>
		/// <returns>デバイスが消失している場合は true、それ以外は false</returns>
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool isDeviceLost()
		{
			return Drawing.isDeviceLost();
		}

		/// <summary>
		/// Each graph gets the plugin resource built by the last UpdatePluginLists and the current
		/// sound output's audio format, or the 16-bit stereo 44100 Hz default.
		/// </summary>
		public static Graph CreateGraph()
		{
			Graph graph = new Graph();
			graph.SetPluginResource(pluginResource); // プラグイン情報設定
			graph.audioSetting = getSoundOutAudioSetting();

			return graph;
		}

		/// <summary>
		/// Picks the plugin for a file by extension and fallback rank: level 0 is the first
		/// candidate after sorting, level 1 the next, and so on. With three candidates, level 1
		/// gives the second and level 3 gives null. Forced-fallback types skip the ranking: level 0
		/// returns the last candidate and any higher level returns null. The method also returns
		/// null when no plugin lists the extension.
		/// </summary>
		public static FileSourceElement CreateFileSourceElement(string path, int fall_back_level)
		{
			string ext;
			List<FileSourcePluginFactory> candidate_factories;
			FileSourceElement ret = null;


			// Path.GetExtension keeps the dot ("a.MP4" gives ".MP4"), so the dot is stripped and
			// the rest lower-cased to compare with plugin entries. An extensionless path gives ""
			// and matches only an empty entry.
			ext = Path.GetExtension(path);
			if (ext.Length >= 1 && ext[0] == '.') {
				ext = ext.Remove(0, 1);
			}
            candidate_factories = new List<FileSourcePluginFactory>(new List<FileSourcePluginFactory>());
			ext = ext.ToLower();
            bool is_forced_fallback = false;
            // Checked against the dotted extension of the full path, not the stripped one built
            // above.
            if (isForceFallBackFileType(path))
            {
                if (fall_back_level == 0)
                {
                    is_forced_fallback = true;
                }
                else
                {
                    return null;
                }
            }



			// プラグインから、対応候補のプラグインをピックアップして、

			FileSourcePluginFactory factory;
			List<string> ext_list;


			// A factory that lists the same extension twice is added twice and takes two ranks.
			foreach (FileSourcePluginFactory factory2 in fileSourceFactories) {
				factory = factory2;
				Debug.Assert(factory.ExtList != null);
				ext_list = factory.ExtList;
				if (ext_list != null) {
					foreach (string listed_ext in ext_list) {
						if (ext == listed_ext.ToLower()) {
							candidate_factories.Add(factory);
						}
					}
				}
			}

			// The resulting order depends on the comparer and on whether the integrated codec is
			// disabled; this byte only feeds that bool.
			byte use_integrated_codec;
			if (IntegratedCodecManager.decodeMode == IntegratedCodecManager.DecodeMode.Disabled){
				use_integrated_codec = 0;
			}
			else{
				use_integrated_codec = 1;
			}
            candidate_factories.Sort(new FileSourcePluginFactoryComparer(use_integrated_codec != 0));

            // スローパフォーマンスのプラグインは常に一番下に
            if (is_forced_fallback)
            {
                // Any level above zero has already returned null, so a forced type gets exactly
                // one attempt.
                if (candidate_factories.Count > 0)
                {
                    ret = (FileSourceElement)candidate_factories[candidate_factories.Count - 1].CreateInstance();
                    ret.fileUri = path;
                }
            }
            else
            {
                // A level equal to or above the candidate count leaves ret null.
                if (candidate_factories.Count > fall_back_level)
                {
                    ret = (FileSourceElement)candidate_factories[fall_back_level].CreateInstance();
                    ret.fileUri = path;
                }
            }

			return ret;
		}

		/// <summary>
		/// Returns a new instance from the first factory whose charCode equals char_code exactly
		/// (ordinal, case-sensitive), or null when none does. The explicit enumerator with Dispose
		/// in finally behaves like foreach.
		/// </summary>
		public static EffectElement CreateEffectElement(string char_code)
		{
			IEnumerator<EffectPluginFactory> enumerator = effectFactories.AsReadOnly().GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					EffectPluginFactory factory = enumerator.Current;
					if (factory.charCode == char_code)
					{
						return (EffectElement)factory.CreateInstance();
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when the captor list is null or no factory yields a source. Factories
		/// before the successful one are still asked to create an instance.
		/// </summary>
		public static CaptureGraph CreateCaptureGraph()
		{
			CaptureGraph graph = null;
			if (captorFactories != null)
			{
				CaptureSourceElement source;
				foreach (CaptorPluginFactory factory in captorFactories)
				{
					source = factory.CreateInstance() as CaptureSourceElement;
					// source が　IsReady == Falseだとnullを返す（CaptorPluginFactoryの実装での）
					// Nullが返ってきた場合は次のプラグインを処理するよ
					// 1個でも生成できればループ終わり
					if (source != null)
					{
						graph = new CaptureGraph(source);
						break; 
					}
				}
			}
			return graph;
		}

        public static unsafe void String2string(NativeString* @out, string @in)
		{
			// The HGLOBAL copy must be freed only after AssignString has copied it; ANSI conversion
			// loses characters outside the current code page.
			IntPtr store = Marshal.StringToHGlobalAnsi(@in);
			global::Module1.InitString(@out);
			global::Module1.AssignString(@out, (sbyte*)store.ToPointer());
			Marshal.FreeHGlobal(store);
		}

        /// <summary>
        /// Unicode counterpart of String2string. The UTF-16 copy keeps every character and is
        /// likewise freed only after AssignString has used it.
        /// </summary>
        public static unsafe void String2wstring(NativeWideString* @out, string @in)
		{
			IntPtr store = Marshal.StringToHGlobalUni(@in);
			global::Module1.InitString(@out);
			global::Module1.AssignString(@out, (char*)store.ToPointer());
			Marshal.FreeHGlobal(store);
		}

		//-------------------------------------------------------------------------

		/// <summary>
		/// デバイスへのアクセスをロックする
		/// </summary>
		public static void Lock()
		{
			// Blocks until the device monitor is free. Monitor is reentrant, so a thread already
			// holding it enters again and must call Unlock once per Lock.
			Monitor.Enter(deviceLock);
		}

		/// <summary>
		/// デバイスへのアクセスのロックを解除する
		/// </summary>
		public static void Unlock()
		{
			// Must run on the thread that called Lock; otherwise Monitor.Exit throws
			// SynchronizationLockException.
			Monitor.Exit(deviceLock);
		}

		/// <summary>
		/// Order matters: assemblies load first because every LoadPluginFactories pass scans
		/// pluginAssemblies, and pluginResource is rebuilt only after all three lists are filled.
		/// </summary>
		public static void UpdatePluginLists()
		{
			Debug.Log("# Plugin Assembly");

			LoadPluginAssemblies(); // プラグインロード関数
			
			
			Debug.Log("\n# VisualFileSource Plugin");
			LoadPluginFactories(fileSourceFactories, typeof(FileSourceElement));
			Debug.Log("\n# VisualEffect Plugin");
			LoadPluginFactories(effectFactories, typeof(EffectElement));
			Debug.Log("\n# Captor Plugin");
			LoadPluginFactories(captorFactories, typeof(CaptureSourceElement));
			pluginResource = new Graph().CreatePluginResource();
		}

		/// <summary>
		/// Clears the list in place and adds a factory for each public, concrete class in any
		/// plugin assembly that derives from baseType. A failure while creating or logging one
		/// factory is swallowed, so only that type is skipped; if logging fails after Add, the
		/// factory stays listed. GetTypes is outside the try, so an exception from it leaves the
		/// method.
		/// </summary>
		private static void LoadPluginFactories(List<FileSourcePluginFactory> factories, Type baseType)
		{
			FileSourcePluginFactory factory = null;
			factories.Clear();
			foreach (Assembly assembly in pluginAssemblies)
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.IsClass && type.IsPublic && !type.IsAbstract && type.IsSubclassOf(baseType))
					{
						try
						{
							factory = global::Module1.CreateFileSourcePluginFactory(assembly, type);
							factories.Add(factory);
							Debug.Log(string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
								factory.Info.Auth, factory.Info.Name,
								factory.Info.MajorVersion, factory.Info.MinorVersion, factory.Info.BuildVersion));
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Same scan as the file-source overload, building effect factories.
		/// </summary>
		private static void LoadPluginFactories(List<EffectPluginFactory> factories, Type baseType)
		{
			EffectPluginFactory factory = null;
			factories.Clear();
			foreach (Assembly assembly in pluginAssemblies)
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.IsClass && type.IsPublic && !type.IsAbstract && type.IsSubclassOf(baseType))
					{
						try
						{
							factory = global::Module1.CreateEffectPluginFactory(assembly, type);
							factories.Add(factory);
							Debug.Log(string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
								factory.Info.Auth, factory.Info.Name,
								factory.Info.MajorVersion, factory.Info.MinorVersion, factory.Info.BuildVersion));
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Same scan again, building captor factories; their order here is the order in which
		/// CreateCaptureGraph tries them.
		/// </summary>
		private static void LoadPluginFactories(List<CaptorPluginFactory> factories, Type baseType)
		{
			CaptorPluginFactory factory = null;
			factories.Clear();
			foreach (Assembly assembly in pluginAssemblies)
			{
				foreach (Type type in assembly.GetTypes())
				{
					if (type.IsClass && type.IsPublic && !type.IsAbstract && type.IsSubclassOf(baseType))
					{
						try
						{
							factory = global::Module1.CreateCaptorPluginFactory(assembly, type);
							factories.Add(factory);
							Debug.Log(string.Format(" auth: {0,-16} | name: {1,-24} | ver: {2}.{3}.{4}",
								factory.Info.Auth, factory.Info.Name,
								factory.Info.MajorVersion, factory.Info.MinorVersion, factory.Info.BuildVersion));
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}

        /// <summary>
        /// Read-only view over the live list, so a later refresh shows through; callers cannot add
        /// or remove entries.
        /// </summary>
        public static IList<FileSourcePluginFactory> FileSourcePluginList
        {
            get
            {
                return fileSourceFactories.AsReadOnly();
            }
        }
        public static IList<EffectPluginFactory> VisualEffectPluginList
        {
            get
            {
                return effectFactories.AsReadOnly();
            }
        }
		/// <summary>
		/// コントロールのハンドルを取得する
		/// </summary>
		/// <returns></returns>
		public static IntPtr getParentHWND()
		{
			return parentHwnd;
		}
		//--------------------------------------------------------------------------
		// サウンドアウト用
		public static void soundStart(object graph)
		{
			// Each sound call checks for a module first, so without one playback runs silently.
			if (soundOutModule != null) {
				soundOutModule.start (graph);
			}
		}
		public static void soundOut(object graph, AudioPacket packet)
		{
			// A null packet is dropped without reaching the module.
			if (packet != null && soundOutModule != null) {
				soundOutModule.soundOut (graph, packet);
			}
		}
		public static void soundStop(object graph)
		{
			if (soundOutModule != null) {
				soundOutModule.stop (graph);
			}
		}
		public static void soundReset(object graph)
		{
			if (soundOutModule != null) {
				// A reset is signalled as an empty packet (0 samples, needReset set) through the
				// normal soundOut path rather than by a separate call.
				AudioPacket packet = new AudioPacket ();
				packet.needReset = true;
				packet.sampleCount = 0;
				soundOutModule.soundOut(graph, packet);
			}
		}

		public static AudioSetting getSoundOutAudioSetting ()
		{
			if (soundOutModule != null) {
				return soundOutModule.getAudioSetting ();
			}
			// Literal fallback matching the static SamplesPerSec, BitPerSample and NumChannels
			// defaults. It does not read those fields, so changing them does not change this
			// result.
			return new AudioSetting ()
			{
				bitPerSample = 16, numChannels = 2, samplesPerSec = 44100
			};
		}
		//--------------------------------------------------------------------------
		// 内部処理解像度の指定
		public enum InternalResolutionSetting
		{
			/// <summary>
			/// FULL (0) is the enum default, so the three setting fields below start as FULL until
			/// assigned.
			/// </summary>
			FULL = 0,
			HALF = 1,
			QUARTER = 2
		}

		public static InternalResolutionSetting ResolutionSetting
		{
			get { return resolutionSetting; }
			set { resolutionSetting = value; }
		}
		private static InternalResolutionSetting resolutionSetting;

		public static InternalResolutionSetting DefaultResolutionSetting
		{
			get { return defaultResolutionSetting; }
			set { defaultResolutionSetting = value; }
		}
		private static InternalResolutionSetting defaultResolutionSetting;

		public static InternalResolutionSetting FullScreenResolutionSetting
		{
			get { return fullScreenResolutionSetting; }
			set { fullScreenResolutionSetting = value; }
		}
		private static InternalResolutionSetting fullScreenResolutionSetting;
        //--------------------------------------------------------------------------
                
		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool moduleTest()
		{
			// Always true.
			return true;
		}

		public static string getExeDirPath()
		{
			string path;

			// Uses the directory of the executing assembly, not the current working directory,
			// e.g. "C:\app\engine.dll" gives "C:\app".
			path = Assembly.GetExecutingAssembly().Location;
			path = Path.GetDirectoryName(path);

			return path;
		}

		public static string getPluginDirPath()
		{
			string ret;


			ret = Assembly.GetExecutingAssembly().Location;
			ret = Path.GetDirectoryName(ret);
			// Appends the folder and a trailing backslash, e.g. "C:\app" gives "C:\app\plugins\";
			// the separators are hard-coded.
			ret += "\\plugins";
			ret = ret + "\\";

			return ret;
		}

		public static string getCodecDirPath()
		{
			string ret;


			ret = Assembly.GetExecutingAssembly().Location;
			ret = Path.GetDirectoryName(ret);
			// Same pattern with a fixed codec folder name, also ending in a backslash.
			ret += "\\DravoNia.Codec";
			ret = ret + "\\";

			return ret;
		}

		public static void resetCurrentDir()
		{
			try {
				// Any failure to change directory is ignored, leaving the current directory as it
				// was.
				Directory.SetCurrentDirectory(getExeDirPath());
			}
			catch (Exception) {
			}
		}


		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool ValidWidth(int width)
		{
			byte r;
			// The unsigned cast folds both bounds into one test. Width 1 gives 0 and passes, and
			// 2048 gives 2047 and passes. 2049 fails, and 0 or any negative wraps to a large value
			// and fails.
			if ((uint)(width - 1) <= 2047) {
				r = 1;
			}
			else {
				r = 0;
			}
			bool ret;
			ret = (r!=0);

			return ret;
		}

		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool ValidHeight(int height)
		{
			byte r;
			// Same 1..2048 test as ValidWidth.
			if ((uint)(height - 1) <= 2047) {
				r = 1;
			}
			else {
				r = 0;
			}
			bool ret;
			ret = (r!=0);

			return ret;
		}

		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool ValidFPS(double fps)
		{
			bool ret;
			// NaN fails both comparisons and is rejected.
			if ((FrameRateMinFPS <= fps) && (fps <= FrameRateMaxFPS)) {
				ret = true;
			}
			else {
				ret = false;
			}

			return ret;
		}

		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool isFallBackVideoFileType(string path)
		{
			string ext;
			ext = Path.GetExtension(path).ToLower();

			// Case-insensitive through ToLower, so ".MOV" also matches.
			if ((ext == ".mov") || (ext == ".m4v")) {
				return true;
			}
			return false;
		}

		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool isFallBackAudioFileType(string path)
		{
			return Path.GetExtension(path).ToLower() == ".m4a";
		}

		[return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public static bool isForceFallBackFileType(string path)
		{
			string ext;
			ext = Path.GetExtension(path).ToLower();

			// Throws if forceFallBackExtensions has not been created, i.e. before Initialize.
			foreach (string t in forceFallBackExtensions)
			{
				// Exact match against stored entries, which setForceFallBackFileType lower-cases.
				// A path with no extension yields "" and matches only an empty entry.
				if (ext == t)
				{
					return true;
				}
			}
			return false;
		}

		public static void setForceFallBackFileType(
			string ext,
			[MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			bool force_fallback)
		{
			string ext_lower;
			bool remove_ret;
			remove_ret = true;

			ext_lower = ext.ToLower();

			// Adding does not check for duplicates, so the same extension can appear several
			// times.
			if (force_fallback) {
				forceFallBackExtensions.Add(ext_lower);
			}
			else {
				// Remove returns true while it still finds an entry, so this loop removes every
				// copy. With two ".mov" entries, two passes remove them and the third returns
				// false.
				while (remove_ret == forceFallBackExtensions.Remove(ext_lower)) {
				}
			}
		}

		public static void setCashDir(string dir)
		{
			// The value is stored as given; getCashFilePath joins it with a separator.
			cashDir = dir;
		}

		public static string getCashDir()
		{
			return cashDir;
		}

		public static string getStringHash(string src_path)
		{
			string ret;
			byte[] hashdata;
			// Lower-cased first so paths differing only in case share one cache entry.
			src_path = src_path.ToLower();
			hashdata = Encoding.UTF8.GetBytes(src_path);

			// MD5 of the UTF-8 bytes gives 16 bytes. BitConverter joins them as "AB-CD-...", and
			// lower-casing plus dash removal leave 32 hex characters.
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

			byte[] value  = md5.ComputeHash(hashdata);

			ret = BitConverter.ToString(value).ToLower().Replace("-", "");

			return ret;
		}

		public static string getCashFilePath(string src_path)
		{
			string hashkey;
			string hashpath;
			string ext;


			// Only .jpg/.jpeg sources keep JPEG; everything else is cached as PNG, e.g.
			// "C:\a\b.JPEG" gives "<cashDir>\<hash>.dravonia.jpg".
			ext = Path.GetExtension(src_path).ToLower();
			if ((ext == ".jpg") || (ext == ".jpeg")) {
				ext = ".jpg";
			}
			else {
				ext = ".png";
			}
			
			
			hashkey = getStringHash(src_path);
			// A null cashDir concatenates as empty, giving a path that starts with the separator.
			hashpath = cashDir + Path.DirectorySeparatorChar;
			hashpath += hashkey;
			hashpath += ".dravonia";
			hashpath += ext;

			return hashpath;
		}
	}
}
