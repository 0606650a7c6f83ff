/*
 * Lays a string out as positioned characters inside a box of width w and height h, then draws
 * them. Setup compares the new description with the stored one: a font, text or colour change
 * rebuilds both the CharInfo list and the FontCharacter objects. Any other layout change
 * recomputes only the list and pushes it into the existing characters. SetupCharacterDesc must
 * fill current before SetupCharacter turns it into characters. Positions are relative to the box
 * centre, and each later line gets a lower Y.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 意味のある X座標,Y座標は文字配置の原点となる左上座標である。
/// </summary>
namespace melvimex
{
	public class Paragraph : IParagraph, IDisposable
	{
		public class Desc : IDesc, IDisposable
		{
		// variable

			public readonly FontSetting font = new FontSetting();
			public	string	str				;//	null - none
			public	ALIGN	v_align			;//	align
			public	ALIGN	h_align			;	
			public	float	line_blank		;//行間は文字高が単位
			public	float	chr_blank		;//char blank
			public	int		color			;
			public	bool	shadow_flg		;//影がない場合はfalse
			public	int		shadow_color	;
			public	float[]	shadow_pos = new float[2];//影の位置

			public	float	x				;//表示位置		X	基本左上基準
			public	float	y				;//表示位置		Y	基本左上基準
			public	float	w				;//表示領域		W	整数で与えること
			public	float	h				;//表示領域		H	整数で与えること
		// function

			//初期設定値に戻す
			void InitializeProc()
			{
			}

			void ResetNeedProc()
			{
			}

			/// <summary>
			/// With all_ false the font and string are kept, which Setup does only when those two
			/// already match.
			/// </summary>
			public virtual void Copy(
				  Paragraph.Desc	d_
				, bool				all_//タプルの分解を省略する場合
			)
			{
				if (all_)
				{
					font.op_Assign(d_.font);
					str		= d_.str;
				}
				v_align			= d_.v_align		;
				h_align			= d_.h_align		;
				line_blank		= d_.line_blank		;
				chr_blank		= d_.chr_blank		;
				color			= d_.color			;
				shadow_flg		= d_.shadow_flg		;
				shadow_color	= d_.shadow_color	;
				// Copies into this instance's own two-element array instead of sharing d_'s, and a
				// longer source array makes CopyTo throw.
				d_.shadow_pos.CopyTo(this.shadow_pos, 0);
				x				= d_.x				;
				y				= d_.y				;
				w				= d_.w				;
				h				= d_.h				;
			}

			//必要かどうか
			public virtual bool IsNeedToResetTexture(IDesc d)
			{
				var d_= (Paragraph.Desc)d;

				var val
								=(!font.op_Inequality(d_.font)			)
								&&(str				== d_.str				)
								&&(color			== d_.color				)
					;
				return !val;
			}
			public virtual bool IsNeedToResetVertex(IDesc d)
			{
				var d_= (Paragraph.Desc)d;

				var val
								=(color				== d_.color				)
					;
				return !val;
			}
			public virtual bool IsNeedToResetLayout(IDesc d)
			{
				var d_= (Paragraph.Desc)d;

				// Any texture difference also counts as a layout difference; x and y are never
				// compared.
				var val
								=(!IsNeedToResetTexture(d)					)
								&&(v_align			== d_.v_align			)
								&&(h_align			== d_.h_align			)
								&&(line_blank		== d_.line_blank		)
								&&(chr_blank		== d_.chr_blank			)
								&&(w				== d_.w					)
								&&(h				== d_.h					)
								&&(shadow_flg		== d_.shadow_flg		)
								&&(shadow_color		== d_.shadow_color		)
								&&(shadow_pos[0]	== d_.shadow_pos[0]		)
								&&(shadow_pos[1]	== d_.shadow_pos[1]		)
					;
				return !val;
			}
		// disposable

			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					// マネージドステートをクリーンアップ
					font?.Dispose();
				}
			}

			public void Dispose()
			{
				Dispose(disposing:true);

				GC.SuppressFinalize(this);
			}
		}

		public enum ALIGN : int
		{
			  MIN = 0
			, MDL
			, MAX
		}

		// variable

		readonly Desc			desc = new Desc();

		List<FontCharacter>		character = new List<FontCharacter>();	// 実体

		List<FontCharacter.CharInfo>	current = new List<FontCharacter.CharInfo>();	// 生成 = SetupCharacterDescに於いて
		// function

		void SetupShadow()
		{
		}

		//--------------------------------------------

		void SetupTexture()
		{
		}


		/// <summary>
		/// Every branch copies desc_ into the stored desc, so the next call compares against these
		/// values.
		/// </summary>
		public virtual void Setup(IDesc desc_)
		{
			if(desc.IsNeedToResetTexture(desc_))
			{
				desc.Copy((Desc)desc_, all_:true);
				SetupCharacterDesc();
				SetupCharacter();
			}
			else
			if(desc.IsNeedToResetVertex(desc_))
			{
				desc.Copy((Desc)desc_, all_:true);
				for(int index = 0; index < current.Count; index++)
				{
					character	[index].Setup(desc.color);
				}
			}
			else
			if(desc.IsNeedToResetLayout(desc_))
			{
				// Font and string match here, and the CharInfo count always equals the number of
				// non-newline characters whatever the width or alignment, so current and character
				// still pair up by index.
				desc.Copy((Desc)desc_, all_:false);
				SetupCharacterDesc();
				for(int index = 0; index < current.Count; index++)
				{
					character	[index].Setup(current[index]);
				}
			}
			else
			{
				// Only fields outside all three checks, such as x and y, differ here.
				desc.Copy((Desc)desc_, all_:false);
			}
		}

		/// <summary>
		/// Disposes the old characters and builds one FontCharacter per entry of current.
		/// </summary>
		public virtual void SetupCharacter()
		{
			desc.font.Begin();//label

			for(var index = 0; index < character.Count; index++)
			{
				character[index]?.Dispose();
			}
			character.Clear();
			for(var index = 0; index < current.Count; index++)
			{
				var chr = new FontCharacter(current[index], desc.font);
				chr.Setup(desc.color);
				character.Add(chr);
			}
			desc.font.End();
		}
		public virtual void SetupCharacterDesc()
		{
			desc.font.Begin();//label

			for(var index_2 = 0; index_2 < current.Count; index_2++)
			{
				(current[index_2] as IDisposable)?.Dispose();
			}
			current.Clear();
			//-----------------------------------


			var  y_offset		= 0;
			// Each pass lays out one line starting at base_index; a null string gives no lines.
			for
			(
				  var base_index	= 0
				
				; desc.str != null && base_index < desc.str.Length
				
				; base_index++
			)
			{
				var length_ = desc.str.Length;

				var w		= 0F;
				var flg		= false;
				for(var index = base_index; index < desc.str.Length; index++)
				{
					// The line's width takes only the characters that it holds, not the one that
					// ends it.
					var chr_w	= desc.font.GetWidth(desc.str[index]) + desc.chr_blank;

					//強制改行対応(外部で文字列加工を行っても良い)

					if(desc.str[index] == '\n')
					{
						length_ = index;
						break;
					}

					//WIDTH対応

					if(w + chr_w >= desc.w && index > base_index)
					{
						// A line's first character is always taken, even if wider than the box.
						// Example: with w = 100 and 30 per character including the blank, the sums
						// are 30, 60 and 90, then 120 breaks, so three fit; at 25 each the fourth
						// reaches exactly 100 and also wraps.
						length_			= index;
						flg				= true;
						break;
					}

					w		+= chr_w;
				}

				//x座標は決まる
				//y座標は別

				var a = 0F;
				switch(desc.h_align)
				{
				case ALIGN.MIN: a = 0F						; break;
				case ALIGN.MDL: a =(desc.w - w) * 0.5F		; break;
				case ALIGN.MAX: a = desc.w - w				; break;
				}
				// Converts to box-centre coordinates. Example: with desc.w = 100 and w = 60, MDL
				// gives a = 20 and x = -30, so the line spans -30 to 30. The trailing chr_blank is
				// part of w.
				var x = a - desc.w * 0.5F;

				var x_offset	= 0;
				for(var index = base_index; index < length_; index++)
				{
					var chr_width		= desc.font.GetWidth(desc.str[index]);//必ず変化するため、比較時に値のAND演算を行っても速度は速くならない
					var chr_height		= desc.font.GetHeight(desc.str[index]);

					// Y starts at h/2, drops by line_blank plus chr_height per earlier line, then
					// by chr_height itself.
					var desc_		= new FontCharacter.CharInfo(
						  desc.str[index]
						, y_offset
						, x_offset
						, desc.color
						, chr_width
						, chr_height
						, x
						//基本的に左上を利用するため、行高さはここでずらす
						, desc.h * 0.5F - (desc.line_blank + chr_height) * y_offset - chr_height
						, desc.shadow_flg
						, desc.shadow_color
						, desc.shadow_pos[0]
						, desc.shadow_pos[1]
					);
					current.Add(desc_);

					x		+= desc.chr_blank + chr_width;

					x_offset++;
				}
				y_offset++;

				// The loop's ++ then resumes at the character that did not fit after a wrap, or
				// just past the '\n' after a newline. At the string's end the loop stops, so a
				// trailing '\n' adds no empty line.
				base_index	= flg ? length_ - 1 : length_;
			}

			//横位置確定後、縦位置確定

			var height =(desc.font.GetHeight('\u0001') + desc.line_blank) * y_offset;
			// Example: with h = 100, a line height of 20, line_blank 0 and two lines, height is
			// 40. MDL subtracts 30 and MAX subtracts 60 from every posY, while MIN leaves the
			// block at the top.
			var y = 0F;
			switch(desc.v_align)
			{
			case ALIGN.MIN: ;									break;
			// Half of MAX, so the block is centred in the box.
			case ALIGN.MDL: y =(desc.h -height)	* 0.5F;break;
			case ALIGN.MAX: y =  desc.h - height;break;
			}
			for(var index = 0; index < current.Count; index++)
			{
				current[index].posY -= y;
			}

			desc.font.End();//label
		}

		public virtual void Draw(ValueType arg_)
		{
			for(int index = 0; index < character.Count; index++)
			{
				character[index].Draw(arg_);
			}
		}

		// disposable

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				// マネージドステートをクリーンアップ
				for(var index = 0; index < character.Count; index++)
				{
					character[index]?.Dispose();
				}
				desc.Dispose();
			}
		}

		public void Dispose()
		{
			Dispose(disposing:true);

			GC.SuppressFinalize(this);
		}
	}
}
