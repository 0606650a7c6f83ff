using System;
using System.Drawing;
using System.Windows.Media;

namespace melvimex
{
	/// <summary>
	/// フォント描画設定クラス
	/// </summary>
	public class FontSetting : System.IDisposable
	{
		unsafe public FontSetting()
		{
			is_begin			= false;
			font				= null;
			// Two unmanaged buffers are allocated here and released in Dispose, on both the
			// disposing and the finalizer path.
			glyph_bitmap		= (sbyte*)Module1.malloc(1048576u);
			d3d_bitmap			= (uint*)Module1.malloc(4194304u);
		}
		/// <summary>
		/// フォントを設定
		/// </summary>
		/// <param name="name_">フォント名</param>
		/// <param name="size_">フォントサイズ</param>
		/// <returns>成否</returns>
		public bool Set(string name_,float size_)
		{
			if(null!=font)
			{
				font.Dispose();
				font = null;
			}
			font	= new System.Drawing.Font(name_, size_);
			name	= string.Copy(name_);
			size	= size_;

			return true;
		}
		/// <summary>
		/// フォント設定を開始する
		/// </summary>
		/// <returns>成否</returns>
		unsafe public bool Begin()
		{
			// Begin fails until Set has created a font.
			if(null==font)
				return false;
		
			hdc = Module1.GetDC(0);

			System.IntPtr hf = font.ToHfont();

			// The previously selected object is kept so End can restore it.
			old_font = (global::HFONT*)Module1.SelectObject(hdc, hf.ToPointer());

			is_begin = true;
			return true;
		}

		/// <summary>
		/// フォント設定を終了する
		/// </summary>
		/// <returns>成否</returns>
		unsafe public bool End()
		{
			// The font made in Begin is selected out and deleted, and the device context is
			// released, so each Begin is undone.
			if(!is_begin)
				return false;

			Module1.DeleteObject(Module1.SelectObject(hdc, old_font));
			Module1.ReleaseDC(0, hdc);
			is_begin = false;

			return true;
		}
		/// <summary>
		/// フォント設定が有効であるか
		/// </summary>
		/// <returns>成否</returns>
		public bool IsValid()
		{
			return is_begin;
		}
		/// <summary>
		/// 指定した文字の高さを取得
		/// </summary>
		/// <param name="code_">文字</param>
		/// <returns>高さ</returns>
		public float GetHeight(char code_)
		{
			// The character argument is ignored; every character gets the line height of the whole
			// font.
			return font.GetHeight();
		}
		/// <summary>
		/// 指定した文字の幅を取得
		/// </summary>
		/// <param name="code_">文字</param>
		/// <returns>幅</returns>
		public float GetWidth(char code_)
		{
			using(Bitmap bmp = new Bitmap(1, 1))
			using(Graphics g = Graphics.FromImage(bmp))
			using(StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
			{
				// A space alone is a trailing space, which is not measured without this flag.
				format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
				return g.MeasureString(code_.ToString(), font, PointF.Empty, format).Width;
			}
		}
		/// <summary>
		/// 指定した文字の描画リソースを作成
		/// </summary>
		/// <param name="code_">文字</param>
		/// <param name="resolution_">解像度</param>
		/// <returns>描画リソース</returns>
		unsafe public DrawResource GetDrawResource(char code_, int resolution_)
		{
			// The glyph is drawn white on a cell of the font's line height and copied as ARGB.
			int h = (int)Math.Ceiling(font.GetHeight());
			int w = Math.Max(1, (int)Math.Ceiling(GetWidth(code_)));
			using(Bitmap bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			{
				using(Graphics g = Graphics.FromImage(bmp))
				{
					g.DrawString(code_.ToString(), font, System.Drawing.Brushes.White, PointF.Empty, StringFormat.GenericTypographic);
				}
				for(int y = 0; y < h; y++)
				{
					for(int x = 0; x < w; x++)
					{
						d3d_bitmap[y * w + x] = (uint)bmp.GetPixel(x, y).ToArgb();
					}
				}
			}
			return new DrawResource(new StaticTexture(w, h, ColorFmt.A8R8G8B8, d3d_bitmap, w * h * 4), Drawing.CreateRectVertex(1, w, h, false));
		}
		/// <summary>
		/// フォントサイズを取得
		/// </summary>
		/// <returns>フォントサイズ</returns>
		public float GetSize()
		{
			return size;
		}

		/// <summary>
		/// クローン演算子
		/// </summary>
		public virtual unsafe FontSetting op_Assign(FontSetting f_)
		{
			// The font is cloned with its name and size, and the font held before is released;
			// the device handle and saved font are shared with the source.
			font?.Dispose();
			font		= (System.Drawing.Font)f_.font.Clone();
			name		= f_.name;
			size		= f_.size;
			is_begin	= f_.is_begin;
			hdc			= f_.hdc;
			old_font	= f_.old_font;

			return this;
		}
		/// <summary>
		/// 不等価演算子
		/// </summary>
		public virtual bool op_Inequality(FontSetting f_)
		{
			return !op_Equality(f_);
		}

		/// <summary>
		/// 等価演算子
		/// </summary>
		public virtual bool op_Equality(FontSetting f_)
		{
			// A null font never compares equal, even to another setting with a null font.
			if(font != null && font.Equals(f_.font))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				font?.Dispose();
				unsafe
				{
					Module1.free(d3d_bitmap);
					Module1.free(glyph_bitmap);
					// A second Dispose frees nothing more.
					d3d_bitmap		= null;
					glyph_bitmap	= null;
				}
			}
			else
			{
				unsafe
				{
					Module1.free(d3d_bitmap);
					Module1.free(glyph_bitmap);
				}
			}
		}
		~FontSetting()
		{
			Dispose (false);
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize (this);
		}
		protected Font font;
		protected float size;
		protected string name;
		protected bool is_begin;
	
		unsafe protected global::HDC* hdc;
		unsafe protected global::HFONT* old_font;

		unsafe protected sbyte* glyph_bitmap;
		unsafe protected uint* d3d_bitmap;

		/// <summary>
		/// 描画リソース
		/// </summary>
		public struct DrawResource 
		{
			public Texture tex;
			public Vertex vtx;
			public int pitch;
			public DrawResource(Texture t_,Vertex v_)
			{
				tex = t_;
				vtx = v_;
				pitch = 0;
			}
		};
	};
}
