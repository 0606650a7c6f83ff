// Stand-in for the Direct3D 9 device of the renderer (the device made on the main window, its
// caps, vertex buffers, the draw call with its render states, and the lost device). It keeps what
// it is handed: the window handle, each vertex's size, and the last draw with its target, bound
// textures, shaders, constants and states, so a caller can see what was asked. It draws nothing.
using System;
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>
	/// テクスチャの画素形式
	/// </summary>
	public enum ColorFmt
	{
		A8R8G8B8,
		YUY2,
		FORMAT_I420,
		FORMAT_NV12,
		FORMAT_YV12,
	}

	/// <summary>
	/// テクスチャの補間 (the default, Point, samples the nearest texel)
	/// </summary>
	public enum TextureFiltering
	{
		Point,
		Linear,
	}

	/// <summary>
	/// 矩形の頂点バッファ
	/// texCoordCount is the number of texture coordinate sets, one per bound texture.
	/// </summary>
	public class Vertex : IDisposable
	{
		public readonly int texCoordCount;
		public readonly int width;
		public readonly int height;
		public readonly bool isFullResolution;
		public bool isDisposed;

		public Vertex(int tex_coord_count, int width_, int height_, bool is_full_resolution)
		{
			texCoordCount = tex_coord_count;
			width = width_;
			height = height_;
			isFullResolution = is_full_resolution;
		}

		public void Dispose()
		{
			isDisposed = true;
		}
	}

	/// <summary>
	/// 描画1回分の指定
	/// </summary>
	public struct DrawArg
	{
		/// <summary>
		/// 描画先との合成方法 (the default, Copy, replaces the target's pixels)
		/// </summary>
		public enum DestColorOp
		{
			Copy,
			CopyColor,
			Add,
			Alpha,
			AlphaBlend,
			Clear,
		}

		public IRenderTarget RenderingTarget;
		public Vertex Vertex;
		public Texture Texture0;
		public Texture Texture1;
		public Texture Texture2;
		public Texture Texture3;
		public Texture Texture4;
		public PixelShader PixelShader;
		public VertexShader VertexShader;
		public List<Vector4> PixelShaderConstant;
		public List<Vector4> VertexShaderConstant;
		public TextureFiltering TextureFilter;
		public DestColorOp destColorOp;
		public Matrix44 LocalWorldMatrix;
		public bool notClearRenderTarget;
	}

	/// <summary>
	/// 描画デバイス
	/// </summary>
	public static class Drawing
	{
		public static IntPtr windowHandle { get; private set; }
		static bool isInitialized;

		/// <summary>
		/// 最後の描画の指定と描画回数
		/// </summary>
		public static DrawArg lastDraw;
		public static int drawCount;

		/// <summary>
		/// ウィンドウにデバイスを作る
		/// </summary>
		public static void Initialize(IntPtr hwnd)
		{
			windowHandle = hwnd;
			isInitialized = true;
		}

		public static void UnInitialize()
		{
			windowHandle = IntPtr.Zero;
			isInitialized = false;
		}

		/// <summary>
		/// Without a device (not initialised, or uninitialised) the device counts as lost.
		/// </summary>
		public static bool isDeviceLost()
		{
			return !isInitialized;
		}

		/// <summary>
		/// A reset needs the device made on the window; without it the reset fails.
		/// </summary>
		public static bool resetDevice()
		{
			return isInitialized;
		}

		public static void Draw(DrawArg arg)
		{
			lastDraw = arg;
			drawCount++;
		}

		public static Vertex CreateRectVertex(int tex_coord_count, int width, int height, bool is_full_resolution = false)
		{
			return new Vertex(tex_coord_count, width, height, is_full_resolution);
		}

		/// <summary>
		/// 描画先の中心を見るビュー・射影行列
		/// A view on the target's centre and an orthographic projection over its size: pixel
		/// (0, 0) goes to (-1, 1) and pixel (Width, Height) to (1, -1).
		/// </summary>
		public static Matrix44 getTargetCenterViewProjectionMatrix(IRenderTarget target)
		{
			var m = new Matrix44();
			m.M11 = 2.0f / target.Width;
			m.M22 = -2.0f / target.Height;
			m.M41 = -1.0f;
			m.M42 = 1.0f;
			return m;
		}

		/// <summary>
		/// 行列を頂点シェーダ定数の後ろに4レジスタ分追加する
		/// The matrix is transposed, so each register holds one column and m4x4 gives p * M.
		/// </summary>
		public static void MatrixToVertexShaderConstant(List<Vector4> list, Matrix44 m)
		{
			list.Add(new Vector4(m.M11, m.M21, m.M31, m.M41));
			list.Add(new Vector4(m.M12, m.M22, m.M32, m.M42));
			list.Add(new Vector4(m.M13, m.M23, m.M33, m.M43));
			list.Add(new Vector4(m.M14, m.M24, m.M34, m.M44));
		}
	}

	/// <summary>
	/// デバイスの能力
	/// </summary>
	public static class DrawingCaps
	{
		/// <summary>
		/// The stand-in device offers no YUY2 texture format, so YUY2 goes through the shader
		/// conversion.
		/// </summary>
		public static bool canUseYUY2Texture()
		{
			return false;
		}
	}
}
