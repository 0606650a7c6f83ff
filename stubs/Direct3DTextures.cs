// Stand-in for the Direct3D 9 textures and render targets of the renderer (IDirect3DTexture9,
// D3DXCreateTextureFromFile, the logo resources and the planar YUV texture sets). It keeps the
// sizes, formats and bytes it is handed and answers from them. It holds no device memory and
// draws nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// 描画先
	/// </summary>
	public interface IRenderTarget
	{
		int Width { get; }
		int Height { get; }
	}

	/// <summary>
	/// 画像の面
	/// </summary>
	public class Surface : IDisposable
	{
		int width;
		int height;
		public bool isDisposed;

		protected Surface(int width_, int height_)
		{
			width = width_;
			height = height_;
		}

		public int Width { get { return width; } }
		public int Height { get { return height; } }

		public virtual void Dispose()
		{
			isDisposed = true;
		}
	}

	/// <summary>
	/// テクスチャ
	/// </summary>
	public class Texture : Surface
	{
		public readonly ColorFmt format;

		protected Texture(int width_, int height_, ColorFmt format_)
			: base(width_, height_)
		{
			format = format_;
		}
	}

	/// <summary>
	/// 描画先にできるテクスチャ
	/// Width and Height are the size the picture uses; actualWidth and actualHeight the size
	/// the texture was made with.
	/// </summary>
	public class TargetTexture : Texture, IRenderTarget
	{
		public int actualWidth;
		public int actualHeight;

		public TargetTexture(int width_, int height_, int actual_width, int actual_height, ColorFmt format_)
			: base(width_, height_, format_)
		{
			actualWidth = actual_width;
			actualHeight = actual_height;
		}
	}

	/// <summary>
	/// 作成時の内容を持ち続けるテクスチャ
	/// The bytes are copied while it is built, so the caller may free its buffer right after.
	/// </summary>
	public unsafe class StaticTexture : Texture
	{
		public byte[] data;

		public StaticTexture(int width_, int height_, ColorFmt format_, void* bits, int size)
			: base(width_, height_, format_)
		{
			data = new byte[size];
			Marshal.Copy((IntPtr)bits, data, 0, size);
		}

		public override void Dispose()
		{
			data = null;
			base.Dispose();
		}
	}

	/// <summary>
	/// 毎フレーム書き換えるテクスチャ
	/// </summary>
	public class DynamicTexture : Texture
	{
		public byte[] data;

		public DynamicTexture(int width_, int height_)
			: base(width_, height_, ColorFmt.A8R8G8B8)
		{
		}

		// Keeps the rows written, pitch bytes each.
		public unsafe void update(sbyte* bits, int pitch)
		{
			data = new byte[pitch * Height];
			Marshal.Copy((IntPtr)bits, data, 0, data.Length);
		}
	}

	/// <summary>
	/// 実行ファイルのリソースから作るテクスチャ
	/// The native resources (logos 104 and 105) are not here: the texture is a blank 1x1
	/// placeholder that keeps the resource id.
	/// </summary>
	public class TextureFromResource : Texture
	{
		public readonly int resourceId;

		public TextureFromResource(int id)
			: base(1, 1, ColorFmt.A8R8G8B8)
		{
			resourceId = id;
		}
	}

	/// <summary>
	/// 画像ファイルから作るテクスチャ
	/// The size is read from the image header; the pixels are not decoded. A file that is not
	/// an image gives NotSupportedFileException, as the loader's failure does.
	/// </summary>
	public class TextureFromFile : Texture
	{
		public readonly string path;
		public readonly bool probeOnly;

		public TextureFromFile(string path_, bool probe_only)
			: this(path_, probe_only, readSize(path_))
		{
		}

		public TextureFromFile(string path_)
			: this(path_, false)
		{
		}

		TextureFromFile(string path_, bool probe_only, System.Drawing.Size size)
			: base(size.Width, size.Height, ColorFmt.A8R8G8B8)
		{
			path = path_;
			probeOnly = probe_only;
		}

		static System.Drawing.Size readSize(string path_)
		{
			try
			{
				using (var stream = new FileStream(path_, FileMode.Open, FileAccess.Read, FileShare.Read))
				using (var image = System.Drawing.Image.FromStream(stream, false, false))
				{
					return image.Size;
				}
			}
			catch (Exception e)
			{
				throw new NotSupportedFileException(path_ + ": " + e.Message);
			}
		}
	}

	/// <summary>
	/// 2枚の描画先を交互に使う
	/// GetTargetTexture is written to, GetRefTexture is read from, Cycle swaps the two.
	/// </summary>
	public class CycleTarget : IDisposable
	{
		TargetTexture[] targets;
		int current;

		public CycleTarget(int width, int height)
		{
			targets = new TargetTexture[] {
				new TargetTexture(width, height, width, height, ColorFmt.A8R8G8B8),
				new TargetTexture(width, height, width, height, ColorFmt.A8R8G8B8),
			};
			current = 0;
		}

		public TargetTexture GetTargetTexture()
		{
			return targets[current];
		}

		public Texture GetRefTexture()
		{
			return targets[1 - current];
		}

		public void Cycle()
		{
			current = 1 - current;
		}

		// Back to the first target, so each frame starts writing into the same texture.
		public void Reset()
		{
			current = 0;
		}

		// Nothing is drawn, so there is no content to clear.
		public void ClearTarget()
		{
		}

		public void Dispose()
		{
			foreach (var target in targets)
			{
				target.Dispose();
			}
		}
	}

	/// <summary>
	/// YV12/I420 の Y・U・V 3面のテクスチャ (U and V are half size on both axes)
	/// </summary>
	public class PlanerYUVTextureSetYV : IDisposable
	{
		public Texture texY;
		public Texture texU;
		public Texture texV;

		public PlanerYUVTextureSetYV(int width, int height)
		{
			texY = new DynamicTexture(width, height);
			texU = new DynamicTexture(width / 2, height / 2);
			texV = new DynamicTexture(width / 2, height / 2);
		}

		public void Dispose()
		{
			texY.Dispose();
			texU.Dispose();
			texV.Dispose();
		}
	}

	/// <summary>
	/// NV12 の Y 面と UV 交互の面のテクスチャ (UV is half size on both axes)
	/// </summary>
	public class PlanerYUVTextureSetNV : IDisposable
	{
		public Texture texY;
		public Texture texUV;

		public PlanerYUVTextureSetNV(int width, int height)
		{
			texY = new DynamicTexture(width, height);
			texUV = new DynamicTexture(width / 2, height / 2);
		}

		public void Dispose()
		{
			texY.Dispose();
			texUV.Dispose();
		}
	}
}
