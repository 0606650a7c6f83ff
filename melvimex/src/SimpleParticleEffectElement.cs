/*
 * Adds an optional mask pass to a particle effect. A rectangle vertex sized to the source element
 * is built when instance resources are created and disposed when they are cleared. Draw either
 * runs OnDraw straight into the output, or, when the EffectPenSwitch parameter is on, renders the
 * effect and a mask into temporary textures and combines them with the untouched input through a
 * mask pixel shader.
 */
using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// シンプルパーチクルエフェクトエレメント
	/// </summary>
	public abstract class SimpleParticleEffectElement : CustomParticleEffectElement
	{
		/// <summary>
		/// マスクのバーテックス
		/// </summary>
		protected Vertex maskVertex;

		/// <summary>
		/// データのインスタンスが作られたとの処理
		/// </summary>
		/// <param name="schd">ドローのスケジュール</param>
		/// <param name="setting">オーディオ用のセッティング</param>
		public override void OnCreateInstanceResource( DrawSchedule schd, AudioSetting setting)
		{
			// Built before the base call, so the vertex exists once the base creation has run, and
			// it uses the source element's current width and height.
			maskVertex = Drawing.CreateRectVertex( 3, this.SourceElement.Width, this.SourceElement.Height, false);

			base.OnCreateInstanceResource( schd, setting);
		}

		/// <summary>
		/// データのインスタンスが消去された時の処理
		/// </summary>
		public override void OnClearInstanceResource()
		{
			if( maskVertex != null)
			{
				maskVertex.Dispose();
				maskVertex = null;
			}

			base.OnClearInstanceResource();
		}

		/// <summary>
		/// エレメントのドローと出力先テクスチャ作成
		/// </summary>
		/// <param name="input">インプットテクスチャ</param>
		/// <param name="output">作成先テクスチャ</param>
		/// <param name="info">デコードパラメータ</param>
		[return: MarshalAs( UnmanagedType.U1)]
		public override bool Draw( Texture input, TargetTexture output, DrawSchedule info)
		{
			// Without instance resources nothing is drawn and false is returned, so the output is
			// left untouched.
			if( InstanceResourceState == ResourceState.None)
			{
				return( false);
			}

			bool ret;

			// The pen switch is read without animation, while InvertMask below is read at the
			// render time, so only the inversion can change over the clip.
			ParamCheckBox penSwitch = ( ParamCheckBox)findParam( "EffectPenSwitch");
			bool penSwitchValue = penSwitch.ValueNotAnimated;
			if( penSwitchValue)
			{
				// Both temporary targets copy the output's logical and actual sizes, so all three
				// textures line up pixel for pixel.
				TargetTexture wkTarget = new TargetTexture( output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);

				ret = OnDraw( input, wkTarget, info);
				if( ret)
				{
					TargetTexture maskTarget = new TargetTexture( output.Width, output.Height, output.actualWidth, output.actualHeight, ColorFmt.A8R8G8B8);
					// The mask is rendered with no input texture into its own target, using
					// additive destination colour.
					procAndRender( null, maskTarget, info, DrawArg.DestColorOp.Add);

					DrawArg drawArg = new DrawArg();

					drawArg.RenderingTarget = output;
					drawArg.TextureFilter = TextureFiltering.Linear;

					// Slot 0 receives the mask, slot 1 the original input and slot 2 the effect
					// result. The chosen shader combines them into the real output.
					drawArg.Vertex = maskVertex;
					drawArg.Texture0 = maskTarget;
					drawArg.Texture1 = input;
					drawArg.Texture2 = wkTarget;

					if( ( ( ParamCheckBox)findParam("InvertMask")).GetValue(info.renderTime) == true)
					{
						drawArg.PixelShader = Engine.invColorMask;
					}
					else
					{
						drawArg.PixelShader = Engine.colorMask;
					}

					Drawing.Draw( drawArg);

					if( maskTarget != null)
					{
						maskTarget.Dispose();
					}
				}

				// The work texture is disposed whether or not OnDraw succeeded. If OnDraw returned
				// false, the mask pass is skipped and false is returned.
				if( wkTarget != null)
				{
					wkTarget.Dispose();
				}
			}
			else
			{
				ret = false;
				if( InstanceResourceState != ResourceState.None)
				{
					ret = OnDraw( input, output, info);
				}
			}

			return( ret);
		}
	}
}
