using System;
using System.Collections.Generic;
using System.Threading;

namespace melvimex
{
	/// <summary>
	/// 描画スレッド、フレームと音声の描画、リソース、保存
	/// </summary>
	public sealed partial class Graph : MixElement
	{
		StaticTexture _DeinterlaceMaskTexture;

		/// <summary>
		/// 描画スレッド
		/// </summary>
		/// <param name="param">Start / StartStrictMode が渡す DeletageStruct</param>
		static void _RenderingThreadDeleagte(object param)
		{
			var target_instance = (DeletageStruct)param;
			target_instance.Target.renderingLoop(target_instance);
		}

		/// <summary>
		/// 描画ループ
		/// Runs until Stop marks target_instance as deleted, the strict-mode output is finished or
		/// an error is raised. Every frame is made under the graph's lock, so Stop, which frees the
		/// resources under the same lock, never runs in the middle of a frame.
		/// </summary>
		void renderingLoop(DeletageStruct target_instance)
		{
			bool force_seek = true;			// 最初のフレームは現在時刻でシークする
			bool need_next_frame = true;

			try
			{
				var start_handler = onStartRendering;
				if (null != start_handler)
				{
					start_handler(this);
				}

				while (false == target_instance.Deleted)
				{
					long frame_start_time = NanoClock.Now;
					bool drawn = false;
					bool strict_mode = false;
					AudioPacket packet = null;

					enter();
					try
					{
						// Stop sets Deleted before it takes the lock, so a stopped graph is not
						// drawn again.
						if (target_instance.Deleted)
						{
							break;
						}

						if (isSimpleGraph && false == isInitMedia)
						{
							initMedia();
						}

						if (false == isSimpleGraph || isInitMedia)
						{
							if (need_next_frame)
							{
								if (false == prepareNextFrame(force_seek))
								{
									// 厳密モードの出力終了
									break;
								}
								force_seek = false;

								// onReachedPlayEndTime's handler may have stopped the graph.
								if (target_instance.Deleted)
								{
									break;
								}
							}

							strict_mode = isStrictMode;
							drawn = renderCurrentFrame(out packet);

							// Sent under the lock, so nothing reaches the sound output after Stop's
							// soundStop.
							if (drawn && null != packet)
							{
								if (false == is_sound_started)
								{
									Engine.soundStart(this);
									is_sound_started = true;
								}
								Engine.soundOut(this, packet);
							}

							// Strict output draws every frame, so a frame that was not ready is tried
							// again; so is a seek, so the sources see it. A new seek request is
							// always taken.
							need_next_frame = drawn || isAlreadySeeked || (false == strict_mode && false == currentSchedule.isSeeked);
						}
					}
					finally
					{
						exit();
					}

					if (drawn)
					{
						var rendered_handler = internalOnRendered;
						if (null != rendered_handler)
						{
							rendered_handler(this);
						}
					}

					// Preview keeps to the frame rate; strict output runs as fast as frames are
					// ready.
					long wait_time = 0;
					if (false == strict_mode && 0 < play_speed)
					{
						wait_time = (long)(OneFrameTime / play_speed) - (NanoClock.Now - frame_start_time);
					}
					if (false == drawn || 0 < wait_time)
					{
						Thread.Sleep((int)Math.Max(1, wait_time / 1000000));
					}
				}
			}
			catch (NotSupportedFileException ex)
			{
				Debug.Print(ex.ToString());
				var handler = onNotSupportedFile;
				if (null != handler)
				{
					handler(this);
				}
			}
			catch (Exception ex)
			{
				Debug.Print(ex.ToString());
				var handler = onRenderingError;
				if (null != handler)
				{
					handler(this);
				}
			}
		}

		/// <summary>
		/// 現在のフレームを描画する
		/// </summary>
		/// <returns>描画できたら true</returns>
		bool renderCurrentFrame(out AudioPacket packet)
		{
			packet = null;

			// A lost device is not drawn on until it is reset.
			if (false == Engine.verifyDevice())
			{
				return false;
			}

			Engine.Lock();
			try
			{
				controlCurrentResource();
				if (isCurrentResourceReady())
				{
					// The sources are told the frame first; they are ready to draw once they have
					// made it.
					preDrawCurrent();
					if (isCurrentReadyToDraw())
					{
						drawCurrent();
						packet = renderCurrentAudio();
						return true;
					}
				}
				return false;
			}
			finally
			{
				Engine.Unlock();
			}
		}

		/// <summary>
		/// 簡易グラフのメディア情報をソースから取り込む
		/// Decoders that read the media information while their resources load (DirectShow,
		/// QuickTime) are made to load them first; until they have, isInitMedia stays false and
		/// this is called again on the next frame.
		/// </summary>
		void initMedia()
		{
			// Resources made for the old media information are rebuilt for the new one.
			if (ResourceState.None != InstanceResourceState)
			{
				ClearInstanceResource();
			}

			var layer = privateLayerList[0];
			var source = layer.source;
			var fileSource = source as FileSourceElement;
			if (null != fileSource)
			{
				// Throws NotSupportedFileException for a file that can't be read.
				fileSource.initMediaInfo(false);
			}

			if (false == source.hasVisual && false == source.hasAudio)
			{
				var schd = new DrawSchedule();
				schd.state = PlayState.PAUSE;
				schd.renderTime = source.StartTime;
				schd.isParentPlayTime = true;
				source.ControlInstanceResource(schd, audioSetting);
				if (ResourceState.Created != source.InstanceResourceState)
				{
					return;
				}
			}

			hasVisual = source.hasVisual;
			hasAudio = source.hasAudio;

			// フレームレート（設定が既定ならソースのもの）
			FrameRate = source.FrameRate;
			var frameRateCombo = findParam("FrameRate") as ParamComboBox;
			if (null != frameRateCombo)
			{
				int index = frameRateCombo.indexOfKey(frameRateCombo.ValueNotAnimated);
				if (g_frameRateSettingList.Count > index && index > 0)
				{
					FrameRate = g_frameRateSettingList[index].frameRate;
				}
			}

			StartTime = source.StartTime;
			Duration = source.Duration;

			// The in/out points and the fades are the user's once set, so only the first
			// initialisation gives them the whole source.
			if (0 == privateOutPoint)
			{
				privateInPoint = source.InPoint;
				privateOutPoint = source.OutPoint;
				setSoundFadeInEndTime(InPoint, InPoint, OutPoint);
				setSoundFadeOutStartTime(OutPoint, InPoint, OutPoint);
				setManualTransitionFadeInEndTime(InPoint, InPoint, OutPoint);
				setManualTransitionFadeOutStartTime(OutPoint, InPoint, OutPoint);
			}

			// 大きさ（アスペクト比と回転の設定どおり）
			Width = source.Width;
			Height = source.Height;
			var aspectCombo = findParam("Aspect") as ParamComboBox;
			if (null != aspectCombo)
			{
				int index = aspectCombo.indexOfKey(aspectCombo.ValueNotAnimated);
				if (g_aspectRatioSettingList.Count > index && index > 0)
				{
					Width = source.Height * g_aspectRatioSettingList[index].AspectRatioX / g_aspectRatioSettingList[index].AspectRatioY;
				}
			}
			if (isRotatedSideways(getSingleClipRotate()))
			{
				var tmp = Height;
				Height = Width;
				Width = tmp;
			}

			isInitMedia = true;
		}

		/// <summary>
		/// 回転の設定を取得する
		/// </summary>
		SingleClipRotateSettingItem.SingleClipRotate getSingleClipRotate()
		{
			var combo = findParam("Rotation") as ParamComboBox;
			if (null != combo)
			{
				int index = combo.indexOfKey(combo.ValueNotAnimated);
				if (0 <= index && index < g_singleClipRotateSettingList.Count)
				{
					return g_singleClipRotateSettingList[index].rotate_mode;
				}
			}
			return SingleClipRotateSettingItem.SingleClipRotate.ROTATE_0;
		}

		/// <summary>
		/// 簡易グラフの描画パターン
		/// The one source is drawn stretched to the graph's size (its aspect setting) and turned by
		/// the rotation setting around the centre, then the graph's effects run.
		/// </summary>
		void drawInSimpleMode(CycleTarget target, DrawSchedule info)
		{
			target.Reset();
			target.ClearTarget();

			if (privateLayerList.Count > 0)
			{
				var layer = privateLayerList[0];
				var source = layer.source;
				var schd2 = layer.graphToLayer(info);
				if (source.hasVisual && source.isPlayTime(schd2) && null != layer.Target)
				{
					layer.Target.Reset();
					source.Draw(layer.Target, schd2);

					if (DeinterlaceMode.FORCE_DEINTERLACE == getDeinterlaceMode())
					{
						deinterlace(layer);
					}

					singleClipRotate = getSingleClipRotate();
					float width = Width;
					float height = Height;
					if (isRotatedSideways(singleClipRotate))
					{
						// The picture is stretched before it is turned, so it takes the swapped
						// size.
						width = Height;
						height = Width;
					}

					var matrix = new Matrix44();
					matrix.SetTransform2D(
						new Vector2((float)(source.Width * 0.5), (float)(source.Height * 0.5)),
						new Vector2(width / source.Width, height / source.Height),
						90.0f * (int)singleClipRotate,
						new Vector2((float)((Width - source.Width) * 0.5), (float)((Height - source.Height) * 0.5)));

					drawLayer(target.GetTargetTexture(), layer, matrix);
				}
			}

			target.Cycle();

			foreach (var effect in PrivateEffectList)
			{
				if (effect.Draw(target.GetRefTexture(), target.GetTargetTexture(), info))
				{
					target.Cycle();
				}
			}
		}

		/// <summary>
		/// インターレース解除の設定を取得する
		/// The default follows the source, and no source here reports interlacing, so only the
		/// forced setting deinterlaces.
		/// </summary>
		DeinterlaceMode getDeinterlaceMode()
		{
			var combo = findParam("Deinterlace") as ParamComboBox;
			if (null != combo)
			{
				int index = combo.indexOfKey(combo.ValueNotAnimated);
				if (0 <= index && index < g_deinterlaceSettingList.Count)
				{
					return g_deinterlaceSettingList[index].deinitelace_mode;
				}
			}
			return DeinterlaceMode.DEFAULT;
		}

		/// <summary>
		/// レイヤの描画結果のインターレースを解除する
		/// Engine.deinterlacePS replaces every even line by the average of the lines above and
		/// below (t1, t2, shifted one line by deinterlaceVS's c5 and c6), picked by the line mask
		/// in t3.
		/// </summary>
		unsafe void deinterlace(GraphLayer layer)
		{
			var input = layer.Target.GetRefTexture();
			int width = input.Width;
			int height = input.Height;

			if (null == _DeinterlaceMaskTexture)
			{
				var bits = new uint[height];
				for (int y = 0; y < height; y += 2)
				{
					bits[y] = 0xFFFFFFFF;
				}
				fixed (uint* p = bits)
				{
					_DeinterlaceMaskTexture = new StaticTexture(1, height, ColorFmt.A8R8G8B8, p, height * 4);
				}
			}
			if (null == _YadifVertexBuffer)
			{
				_YadifVertexBuffer = Drawing.CreateRectVertex(4, width, height, true);
			}

			var arg = new DrawArg();
			arg.RenderingTarget = layer.Target.GetTargetTexture();
			arg.Vertex = _YadifVertexBuffer;
			arg.Texture0 = input;
			arg.Texture1 = input;
			arg.Texture2 = input;
			arg.Texture3 = _DeinterlaceMaskTexture;
			arg.PixelShader = Engine.deinterlacePS;
			arg.PixelShaderConstant = new List<Vector4>();
			arg.PixelShaderConstant.Add(new Vector4(0.5f, 0.5f, 0.5f, 0.5f));
			arg.VertexShader = Engine.deinterlaceVS;
			arg.VertexShaderConstant = new List<Vector4>();
			Drawing.MatrixToVertexShaderConstant(arg.VertexShaderConstant, Drawing.getTargetCenterViewProjectionMatrix(arg.RenderingTarget));
			arg.VertexShaderConstant.Add(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
			arg.VertexShaderConstant.Add(new Vector4(0.0f, -1.0f / height, 0.0f, 0.0f));
			arg.VertexShaderConstant.Add(new Vector4(0.0f, 1.0f / height, 0.0f, 0.0f));
			arg.VertexShaderConstant.Add(new Vector4(0.0f, 0.0f, 0.0f, 0.0f));
			Drawing.Draw(arg);

			layer.Target.Cycle();
		}

		/// <summary>
		/// レイヤを不透明度をかけて加算で描画する
		/// Engine.vertexColorShader takes the vertex colour from c0 and the position matrix from
		/// c1-c4, so the layer's colours are multiplied by the opacity.
		/// </summary>
		void drawLayer(TargetTexture target, GraphLayer layer, Matrix44 matrix, float opacity)
		{
			var arg = new DrawArg();
			arg.RenderingTarget = target;
			arg.Texture0 = layer.Target.GetRefTexture();
			arg.destColorOp = DrawArg.DestColorOp.Add;
			arg.Vertex = layer.getVertex(false);
			arg.TextureFilter = TextureFiltering.Linear;
			arg.LocalWorldMatrix = matrix;
			arg.VertexShader = Engine.vertexColorShader;
			arg.VertexShaderConstant = new List<Vector4>();
			arg.VertexShaderConstant.Add(new Vector4(opacity, opacity, opacity, opacity));
			Drawing.MatrixToVertexShaderConstant(arg.VertexShaderConstant, multiplyMatrix(matrix, Drawing.getTargetCenterViewProjectionMatrix(target)));
			Drawing.Draw(arg);
		}

		/// <summary>
		/// 行列の積 a * b（点は a の後に b で変換される）
		/// </summary>
		static Matrix44 multiplyMatrix(Matrix44 a, Matrix44 b)
		{
			var m = new Matrix44();
			m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return m;
		}

		/// <summary>
		/// 自動トランジションの強度を算出する
		/// A layer fades in over the start of its layer time when a neighbour ends just before it,
		/// fades out over its end when a neighbour starts just after it, and cross-fades over the
		/// part it shares with a partly overlapping layer. A neighbour that can't play shows
		/// nothing, so that edge is cut. The result is the lowest of these; full intensity is
		/// reported as a cut, since nothing is faded.
		/// </summary>
		/// <param name="time">グラフの時刻</param>
		void calcTransition(long time, GraphLayer layer, out TransitionKind kind, out double intensity)
		{
			long layer_time = time - layer.StartPoint;
			long duration = layer.source.ActualDuration;
			intensity = 1.0;

			GraphLayer prev_layer;
			GraphLayer next_layer;
			findNeighborLayers(layer, out prev_layer, out next_layer);
			if (null != prev_layer)
			{
				intensity = Math.Min(intensity, calcTransitionIntensity(layer_time, duration, false, isPlayDisabled(prev_layer)));
			}
			if (null != next_layer)
			{
				intensity = Math.Min(intensity, calcTransitionIntensity(layer_time, duration, true, isPlayDisabled(next_layer)));
			}

			foreach (var other in getPlayingLayers(time, true))
			{
				if (other == layer)
				{
					continue;
				}
				long overlap_duration;
				getOverlapDuration(layer, other, out overlap_duration);
				if (overlap_duration <= 0)
				{
					continue;
				}
				bool is_cut = isPlayDisabled(other);
				if (layer.StartPoint < other.StartPoint)
				{
					// 後ろ側で被ってる : fades out over the shared end.
					intensity = Math.Min(intensity, calcTransitionIntensity(layer_time - (duration - overlap_duration), overlap_duration, true, is_cut));
				}
				else
				{
					// 前側で被ってる : fades in over the shared start.
					intensity = Math.Min(intensity, calcTransitionIntensity(layer_time, overlap_duration, false, is_cut));
				}
			}

			kind = (intensity < 1.0) ? TransitionKind.Fade : TransitionKind.Cut;
		}

		/// <summary>
		/// 簡易グラフの音声を作る
		/// The source's packet gets this graph's volume and sound fades.
		/// </summary>
		AudioPacket simpleRendering(DrawSchedule info)
		{
			var layer = privateLayerList[0];
			var schd2 = layer.graphToLayer(info);
			if (false == layer.source.isPlayTime(schd2))
			{
				return null;
			}

			var packet = layer.source.renderAudio(schd2);
			if (null != packet && 0 < packet.sampleCount)
			{
				fadeInOut(packet, info.renderTime);
			}
			return packet;
		}

		/// <summary>
		/// タイムラインの音声を作る（再生中のレイヤの音声を足し合わせる）
		/// Each layer's audio is collected in its layersAudioBuffer. The mixed packet is as long as
		/// the shortest buffer, and the rest stays for the next frame, so no audio is dropped or
		/// played twice. A layer that asks for a reset drops its buffer, and the mix asks for a
		/// reset too.
		/// </summary>
		AudioPacket timelineRendering(DrawSchedule info)
		{
			bool need_reset = false;
			var layers = new List<GraphLayer>();
			foreach (var layer in privateLayerList)
			{
				var schd2 = layer.graphToLayer(info);
				schd2.isParentPlayTime = (isPlayTime(info) & schd2.isParentPlayTime);
				if (null == layer.source || false == layer.source.hasAudio || false == layer.source.isPlayTime(schd2))
				{
					layer.layersAudioBuffer = null;
					continue;
				}

				var packet = layer.source.renderAudio(schd2);
				if (null != packet)
				{
					if (packet.needReset)
					{
						need_reset = true;
						layer.layersAudioBuffer = null;
					}
					if (0 < packet.sampleCount && null != packet.samples)
					{
						layer.layersAudioBuffer = joinAudio(layer.layersAudioBuffer, packet);
					}
				}
				if (null != layer.layersAudioBuffer)
				{
					layers.Add(layer);
				}
			}

			AudioPacket mixed = null;
			if (layers.Count > 0)
			{
				var first = layers[0].layersAudioBuffer;
				int count = first.sampleCount;
				foreach (var layer in layers)
				{
					count = Math.Min(count, layer.layersAudioBuffer.sampleCount);
				}

				mixed = new AudioPacket(count, first.numChannels, first.samplesPerSec);
				int length = count * first.numChannels;
				var sum = new long[length];
				foreach (var layer in layers)
				{
					var buffer = layer.layersAudioBuffer;
					for (int i = 0; i < length; ++i)
					{
						sum[i] += buffer.samples[i];
					}
					layer.layersAudioBuffer = splitAudio(buffer, count);
				}
				for (int i = 0; i < length; ++i)
				{
					mixed.samples[i] = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, sum[i]));
				}
			}

			if (need_reset)
			{
				if (null == mixed)
				{
					mixed = new AudioPacket();
				}
				mixed.needReset = true;
			}
			return mixed;
		}

		/// <summary>
		/// 音声をつなげる
		/// </summary>
		static AudioPacket joinAudio(AudioPacket head, AudioPacket tail)
		{
			if (null == head)
			{
				return tail;
			}
			var v = new AudioPacket(head.sampleCount + tail.sampleCount, head.numChannels, head.samplesPerSec);
			int head_length = head.sampleCount * head.numChannels;
			Array.Copy(head.samples, 0, v.samples, 0, head_length);
			Array.Copy(tail.samples, 0, v.samples, head_length, tail.sampleCount * tail.numChannels);
			return v;
		}

		/// <summary>
		/// 先頭の count サンプルを除いた残りを取得する（残りが無ければ null）
		/// </summary>
		static AudioPacket splitAudio(AudioPacket packet, int count)
		{
			int rest = packet.sampleCount - count;
			if (rest <= 0)
			{
				return null;
			}
			var v = new AudioPacket(rest, packet.numChannels, packet.samplesPerSec);
			Array.Copy(packet.samples, count * packet.numChannels, v.samples, 0, rest * packet.numChannels);
			return v;
		}

		/// <summary>
		/// 設定項目のリストからコンボボックスの項目を作る
		/// The keys are the charCodes, whose prefixes ("a0-", "b0-" ...) keep the list order, so
		/// Keys[0] is the default item.
		/// </summary>
		static SortedList<string, string> toComboItems<T>(List<T> list) where T : I_GraphSettingItem
		{
			var items = new SortedList<string, string>();
			foreach (var item in list)
			{
				items.Add(item.charCode, item.dispName);
			}
			return items;
		}

		/// <summary>
		/// 描画リソースを作る
		/// Only the root graph, which runs the render thread, needs the output targets and the
		/// final and logo vertices; a timeline graph needs its background vertex.
		/// </summary>
		public override sealed void OnCreateInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			InstanceResourceState = ResourceState.Creating;

			if (schd.isRootElement)
			{
				_CycleTarget = new CycleTarget(resultWidth, resultHeight);

				if (isStrictMode)
				{
					_DrawingTarget = new TargetTexture(strictMode_ResultWidth, strictMode_ResultHeight, strictMode_ResultWidth, strictMode_ResultHeight, ColorFmt.A8R8G8B8);
				}
				else
				{
					_DrawingTarget = new TargetTexture(resultWidth, resultHeight, resultWidth, resultHeight, ColorFmt.A8R8G8B8);
				}

				// drawCurrent scales the frame into the strict output unless the aspect ratio is
				// ignored; then the vertex itself covers the whole output.
				if (isStrictMode && ignoreAspectRatio)
				{
					_VertexBuffer = Drawing.CreateRectVertex(1, strictMode_ResultWidth, strictMode_ResultHeight, true);
				}
				else
				{
					_VertexBuffer = Drawing.CreateRectVertex(1, resultWidth, resultHeight, true);
				}

				if (is_logo_play)
				{
					// The same choice of logo as drawCurrent.
					Texture logo = (resultHeight > 338) ? Engine.logoTexture : Engine.logoSmallTexture;
					_SolidVertexBuffer = Drawing.CreateRectVertex(1, logo.Width, logo.Height, true);
				}
			}

			if (false == isSimpleGraph)
			{
				_BackgroundVertex = Drawing.CreateRectVertex(1, Width, Height, true);
			}

			InstanceResourceState = ResourceState.Created;
		}

		/// <summary>
		/// 保存する
		/// The graph node holds its settings as attributes, then its parameters, optional data,
		/// effects, layer transform and sub elements as the loaders read them, then its layers,
		/// each with the source it holds.
		/// </summary>
		/// <param name="is_write_header">プロジェクトのヘッダを書くかどうか</param>
		public void save(ProjectWriter writer, bool is_write_header)
		{
			enter();
			try
			{
				if (is_write_header)
				{
					writer.beginNode("Project");
					writer.writeAttribute("Version", Info.MajorVersion.ToString() + "." + Info.MinorVersion.ToString() + "." + Info.BuildVersion.ToString());
				}

				writer.beginNode("Graph");
				writer.writeAttribute("CharCode", Info.CharCode);
				writer.writeAttribute("Name", Info.Name);
				writer.writeAttribute("isSimpleGraph", isSimpleGraph.ToString());
				writer.writeAttribute("Width", Width.ToString());
				writer.writeAttribute("Height", Height.ToString());
				writer.writeAttribute("OneFrameTime", OneFrameTime.ToString());
				writer.writeAttribute("StartTime", StartTime.ToString());
				writer.writeAttribute("Duration", Duration.ToString());
				writer.writeAttribute("InPoint", InPoint.ToString());
				writer.writeAttribute("OutPoint", OutPoint.ToString());
				writer.writeAttribute("isLoopPlayMode", isLoopPlayMode.ToString());
				writer.writeAttribute("SoundFadeInEndTime", m_sndFadeIn_endTime.ToString());
				writer.writeAttribute("SoundFadeOutStartTime", m_sndFadeOut_startTime.ToString());
				writer.writeAttribute("InPointVolume", m_soundInPointVolume.ToString());
				writer.writeAttribute("OutPointVolume", m_soundOutPointVolume.ToString());
				writer.writeAttribute("isAutoTransitionMode", isAutoTransitionMode.ToString());
				writer.writeAttribute("ManualTransitionFadeInEndTime", m_transitionTime.ToString());
				writer.writeAttribute("ManualTransitionFadeOutStartTime", m_transitionFadeOutStartTime.ToString());
				writer.writeAttribute("ManualOpacity", m_manualTransitionOpacity.ToString());
				writer.writeAttribute("InPointOpacity", m_transitionInPointOpacity.ToString());
				writer.writeAttribute("OutPointOpacity", m_transitionOutPointOpacity.ToString());

				writeParamList(writer);
				writeOptionalData(writer);
				writeEffectList(writer);
				writeTransformParam(writer);
				writeSubElementList(writer);

				writer.beginNode("LayerList");
				foreach (var layer in privateLayerList)
				{
					writer.beginNode("Layer");
					writer.writeAttribute("Priority", layer.Priority.ToString());
					writer.writeAttribute("StartPoint", layer.StartPoint.ToString());
					if (null != layer.source)
					{
						// A graph inside a layer has no project header of its own.
						var graph = layer.source as Graph;
						if (null != graph)
						{
							graph.save(writer, false);
						}
						else
						{
							layer.source.save(writer);
						}
					}
					writer.endNode();
				}
				writer.endNode();

				writer.endNode();

				if (is_write_header)
				{
					writer.endNode();
				}
			}
			finally
			{
				exit();
			}
		}
	}
}
