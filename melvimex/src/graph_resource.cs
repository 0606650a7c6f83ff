/*
 * Holds the graph's render resources and draws each prepared frame. The small wrappers apply the
 * per-frame calls to currentSchedule, the schedule built by prepareNextFrame. drawCurrent renders
 * the graph into _CycleTarget, can draw a logo over it, and copies the result into _DrawingTarget,
 * scaled and centred to the strict-mode output size when that differs. drawInNomalMode draws each
 * playing visual layer into its own target, composites the layers in reversed LayerSort order with
 * their transition opacity, then runs the effects, cycling the target after each effect that drew.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace melvimex
{
	/// <summary>
	/// 描画関連
	/// </summary>
	public sealed partial class Graph : MixElement
	{
		CycleTarget _CycleTarget;
		Vertex _VertexBuffer;
		Vertex _BackgroundVertex;
		Vertex _YadifVertexBuffer;
		int privateResultWidth;
		int privateResultHeight;
		Vertex _CosVertexBuffer;
		DynamicTexture _DynamicBlackTexture;
		IRenderTarget _DrawingTarget;
		Vertex _SolidVertexBuffer;
		bool is_drawing_started_yet;

		VertexShader pUICosShader;

		/// <summary>
		/// 現在のフレームのリソースを制御する
		/// </summary>
		void controlCurrentResource()
		{
			// Uses audioSetting, the public setting, which ControlInstanceResource also stores in
			// privateAudioSetting.
			ControlInstanceResource(currentSchedule, audioSetting);
		}

		/// <summary>
		/// 現在のフレームを描画できるかどうか
		/// </summary>
		bool isCurrentReadyToDraw()
		{
			return isReadyToDraw(currentSchedule);
		}

		/// <summary>
		/// 現在のフレームのリソースが準備できているかどうか
		/// </summary>
		bool isCurrentResourceReady()
		{
			return isResourceReady(currentSchedule);
		}

		/// <summary>
		/// 現在のフレームの描画の前準備
		/// </summary>
		void preDrawCurrent()
		{
			onPreDraw(currentSchedule);
		}

		/// <summary>
		/// 現在のフレームを描画して最終出力へ転送する
		/// </summary>
		void drawCurrent()
		{
			Debug.Assert(is_at_play_preview);
			Draw(_CycleTarget, currentSchedule);

			// ロゴ
			float uiScaling;
			if (true == is_logo_play)
			{
				_CycleTarget.Cycle();

				var draw_arg = new DrawArg();
				draw_arg.Vertex = _SolidVertexBuffer;
				draw_arg.RenderingTarget = _CycleTarget.GetTargetTexture();
				draw_arg.destColorOp = DrawArg.DestColorOp.Alpha;		// 1.0f - SrcA の掛けあわせ
				draw_arg.TextureFilter = TextureFiltering.Linear;

				// Logo size and margins grow with the graph height: Height 676 gives 676 / 338 *
				// 1.2 = 2.4, with margins of 24 and 19.2.
				uiScaling = (float)(Height / 338.0 * 1.2f);
				float logo_width_mergin = uiScaling * 10.0f;
				float logo_height_mergin = uiScaling * 8;

				// 全体のサイズを決める
				if (resultHeight > 338)
				{
					draw_arg.Texture0 = Engine.logoTexture;
				}
				else
				{
					draw_arg.Texture0 = Engine.logoSmallTexture;
				}

				var transform = new Matrix44();
				transform.SetTransform2D(new Vector2(0, 0), new Vector2(uiScaling, uiScaling), 0, new Vector2(logo_width_mergin, logo_height_mergin));
				
				draw_arg.LocalWorldMatrix = transform;

				Drawing.Draw( draw_arg );					// 描画

				_CycleTarget.Cycle();						// 描画反映
			}


			/// <summary>
			/// 最終出力
			/// </summary>

			var arg = new DrawArg();

			if (true == isStrictMode)
			{
				// Strict mode with a different output size: unless ignoreAspectRatio is set, the
				// frame is scaled by one factor to fit inside the output and centred. With
				// ignoreAspectRatio, no matrix is set and only linear filtering is chosen.
				if ((resultWidth != strictMode_ResultWidth || resultHeight != strictMode_ResultHeight))
				{
					// スケーリング
					arg.TextureFilter = TextureFiltering.Linear;

					if (false == ignoreAspectRatio)
					{
						float scaling;
						{
							// The image is fitted by height first and by width if that is too
							// wide: a 1920x1080 frame into 1280x1024 gives 1024/1080 = 0.948,
							// making it 1820 wide, which is over 1280, so 1280/1920 = 0.667 is
							// used.
							float norm0 = (float)((double)strictMode_ResultHeight / resultHeight);
							int iWidth = strictMode_ResultWidth;
							if ((double)(float)resultWidth * norm0 > (float)iWidth)
							{
								norm0 = (float)((double)iWidth / resultWidth);
							}

							scaling = norm0;
						}

						// 領域調整
						float wc;
						{
							int iWidth = strictMode_ResultWidth;
							// wc and hc move the frame's centre onto the output's centre: (1280 -
							// 1920) / 2 = -320 and (1024 - 1080) / 2 = -28.
							wc = (float)((iWidth * 0.5) - (resultWidth * 0.5));
						}



						float hc;
						{
							int iHeight = strictMode_ResultHeight;
							hc = (float)((iHeight * 0.5) - (resultHeight * 0.5));
						}


						Matrix44 pScalingMatrix44 = new Matrix44();
						pScalingMatrix44.SetTransform2D(new Vector2((float)(resultWidth * 0.5), (float)(resultHeight * 0.5)), new Vector2(scaling, scaling), 0, new Vector2(wc, hc));
						
						arg.LocalWorldMatrix = pScalingMatrix44;								// 拡大縮小の行列を指定
					}
				}
			}

			arg.Vertex = _VertexBuffer;
			arg.Texture0 = _CycleTarget.GetRefTexture();

			if (false == isStrictMode)
			{
				// Only strict output clears the destination before drawing; in preview, the
				// existing contents are kept.
				arg.notClearRenderTarget = true;
			}

			arg.RenderingTarget = _DrawingTarget;

			var draw_target_texture = arg.Texture0;
			var last_target_texture = arg.RenderingTarget;

			if ((	draw_target_texture.Width  != last_target_texture.Width  )
				||	draw_target_texture.Height != last_target_texture.Height ) {
			
				arg.TextureFilter = TextureFiltering.Linear;
			}

			Drawing.Draw(arg);
		}

        /// <summary>
		/// 現在のフレームの AudioPacket を作成する
		/// </summary>
		AudioPacket renderCurrentAudio()
		{
			AudioPacket packet = null;
			// Audio is made while playing or paused; in STOP the result is null.
			if (State == PlayState.PLAY_FORWARD || State == PlayState.PAUSE)
			{
				Debug.Assert(is_at_play_preview);
				packet = renderAudio(currentSchedule);
			}

			return packet;
		}

		/// <summary>
		/// ループバックしたことを通知する
		/// </summary>
		void notifyLoopBack()
		{
			_LoopBackFlag = true;
		}

		/// <summary>
		/// レイヤの開始位置からの時刻を設定する
		/// </summary>
		void adjustLayerSchedule(DrawSchedule schd, GraphLayer layer)
		{
			if (layer != null && false == isSimpleGraph)
			{
				schd.timeToInPoint = schd.renderTime - layer.StartPoint;
			}
		}

		/// <summary>
		/// レイヤを加算で描画する
		/// </summary>
		void drawLayer(TargetTexture target, GraphLayer layer, Matrix44 matrix)
		{
			var arg = new DrawArg();
			arg.RenderingTarget = target;
			arg.Texture0 = layer.Target.GetRefTexture();
			arg.destColorOp = DrawArg.DestColorOp.Add;
			// Layers are added onto the target. In strict mode, a layer whose matrix keeps it on
			// whole pixels uses the aligned vertex with point sampling; every other case uses
			// linear filtering.
			if (isStrictMode && RenderUtility.isPixelAligned(layer, matrix))
			{
				arg.Vertex = layer.getVertex(true);
				arg.TextureFilter = TextureFiltering.Point;
			}
			else
			{
				arg.Vertex = layer.getVertex(false);
				arg.TextureFilter = TextureFiltering.Linear;
			}
			arg.LocalWorldMatrix = matrix;
			Drawing.Draw(arg);
		}

		/// <summary>
		/// タイムラインの描画パターン
		/// </summary>
		void drawInNomalMode(CycleTarget target, DrawSchedule info)
		{
			var drawLayers = new List<GraphLayer>();
			// First pass: each playing visual layer is reset and drawn into its own target. The
			// second pass composites the layers onto the graph target.
			foreach (var layer in privateLayerList)
			{
				var schd2 = (DrawSchedule)(info.deepCopy());
				schd2.isParentPlayTime = (isPlayTime(info) & schd2.isParentPlayTime);
				if (null != layer.source && layer.source.hasVisual && layer.source.isPlayTime(layer.graphToLayer(schd2)))
				{
					layer.Target.Reset();
					layer.source.Draw(layer.Target, layer.graphToLayer(schd2));
					drawLayers.Add(layer);
				}
			}

			// 優先度順に並べる
			drawLayers.Sort(new LayerSort());
			// LayerSort's order is reversed, so compositing runs from the last element of that
			// order to the first.
			drawLayers.Reverse();

			target.Reset();
			target.ClearTarget();

			if (drawLayers.Count != 0)
			{
				foreach (var layer in drawLayers)
				{
					if (layer.source.hasVisual)
					{
						TransitionKind kind = TransitionKind.Fade;
						double opacity = 1.0;
						var graph = layer.source as Graph;
						// An auto-transition child graph gets kind and opacity from
						// calcTransition. A manual one uses its fade opacity at the layer-local
						// time InPoint + (render - start): InPoint 1 s, start 5 s and render 7 s
						// give 3 s. Other sources stay at 1.0.
						if (graph != null && graph.isAutoTransitionMode)
						{
							calcTransition(info.renderTime, layer, out kind, out opacity);
						}
						else if (graph != null)
						{
							long graph_time = layer.source.InPoint + (info.renderTime - layer.StartPoint);
							opacity = graph.getFadeOpacity(graph_time);
						}

						// 除外指定されたレイヤは不透明で描画する
						if (is_ignore_pause_layer)
						{
							var ignore_layer = ignorePauseLayer;
							if (ignore_layer != null && layer == ignore_layer)
							{
								opacity = 1.0;
							}
						}

						long layer_time = layer.source.InPoint + (info.renderTime - layer.StartPoint);
						Matrix44 matrix = layer.source.getLayerTransform(layer_time);
						// A non-Fade kind draws without an opacity; Fade passes the opacity to the
						// drawLayer overload that takes one.
						if (kind != TransitionKind.Fade)
						{
							drawLayer(target.GetTargetTexture(), layer, matrix);
						}
						else
						{
							drawLayer(target.GetTargetTexture(), layer, matrix, (float)opacity);
						}
					}
				}
			}
			else
			{
				// 描画するレイヤが無いときは背景を描く
				var arg = new DrawArg();
				arg.Vertex = _BackgroundVertex;
				arg.RenderingTarget = target.GetTargetTexture();
				Drawing.Draw(arg);
			}

			// Cycling makes the composite the effects' input. Each effect reads the reference and
			// writes the target, and the target is cycled only when the effect reports it drew, so
			// an effect that returns false leaves the previous result current.
			target.Cycle();

            foreach ( var effect in PrivateEffectList )
			{
                bool ret;
                ret = effect.Draw(target.GetRefTexture(), target.GetTargetTexture(), info);

				if ( true == ret )
				{
					target.Cycle();
				}
			}
		}
	}
}
