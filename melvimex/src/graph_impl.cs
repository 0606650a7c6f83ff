/*
 * Defines the graph's tuning limits and the static option lists behind the simple graph's combo
 * boxes, then the graph's structural and per-frame work. deepCopy rebuilds a graph field by field,
 * effects before layers, re-clamping fade levels and pointing combo handlers at the clone.
 * AddInput and RemoveInput change privateLayerList between enter and exit and keep each source's
 * Parent in step. Per frame, ControlInstanceResource creates resources, isResourceReady and
 * isReadyToDraw gate drawing, onPreDraw and Draw render, and renderAudio builds packets; the
 * layer-facing calls pass each layer its own deep copy of the schedule, converted by graphToLayer.
 * Dispose tears down layers and sources.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>
	/// グラフ
	/// </summary>
	public sealed partial class Graph : MixElement
	{

		// 各パラメータ表示名
		public static string SimpleGraphTextTitle = MessageTable.get("textSourceTitle");
		public static string TimelineGraphTextTitle = MessageTable.get("textTimeline");
		public static string ParamSpeedName = MessageTable.get("textSourceSpeed");
		/// <summary>
		/// renderAudio and volumeControl look this name up in ParamList by exact comparison, so it
		/// must equal the name given to the ParamDouble in createSimpleFileSourceGraph.
		/// </summary>
		public static string ParamVolumeName = "Volume";

		/// <summary>
		/// ボリューム最大値
		/// </summary>
		public static double MaxVolume = 2.0;
		/// <summary>
		/// ボリューム標準値
		/// </summary>
		public static double DefaultVolume = 1.0;
		/// <summary>
		/// ボリューム最小値
		/// </summary>
		public static double MinVolume = 0.0;

		/// <summary>
		/// prepareNextFrame uses the plain time formulas only when play_speed equals this exactly;
		/// any other value goes through the scaled branch.
		/// </summary>
		public static double PlaySpeedNormal = 1.0;



		/// <summary>
		/// 不透明度最大値
		/// </summary>
		public static double MaxOpacity = 1.0;
		/// <summary>
		/// 不透明度最小値
		/// </summary>
		public static double MinOpacity = 0.0;
		/// <summary>
		/// トランジション強度最大値
		/// </summary>
		public static double MaxTransitionIntensity = 1.0;
		/// <summary>
		/// トランジション強度最小値
		/// </summary>
		public static double MinTransitionIntensity = 0.0;
		/// <summary>
		/// ボリューム 1段階の幅
		/// </summary>
		public static double VolumeStep1 = 0.01;
		/// <summary>
		/// ボリューム 5段階の幅
		/// </summary>
		public static double VolumeStep5 = 0.05;
		/// <summary>
		/// 不透明度 1段階の幅
		/// </summary>
		public static double OpacityStep1 = 0.01;
		/// <summary>
		/// 不透明度 5段階の幅
		/// </summary>
		public static double OpacityStep5 = 0.05;

		static int g_svDisableDenterlaceListIndex;

		private enum DeinterlaceMode
		{
			DEFAULT = 0,
			FORCE_DEINTERLACE = 1,
			NO_DEINTERLACE = 2,
		}

		private enum TransitionKind
		{
			Fade = 0,
			Cut = 1,
		}

		/// <summary>
		/// Combo entry pairing a display name and a stored key (charCode) with a deinterlace mode;
		/// the static constructor builds the three instances.
		/// </summary>
		class DeinterlaceSettingItem : I_GraphSettingItem
		{
			string m_dispName;
			string m_charCode;
			public DeinterlaceMode deinitelace_mode;

			public virtual string dispName
			{
				get { return m_dispName; }
				set { m_dispName = value; }
			}
			public virtual string charCode
			{
				get { return m_charCode; }
				set { m_charCode = value; }
			}
		};

		/// <summary>
		/// Combo entry for the frame-rate option; frameRateSettingChanged reads frameRate from the
		/// entry at the selected key's list position.
		/// </summary>
		class AllFrameRateSettingItem : I_GraphSettingItem
		{
			string m_dispName;
			string m_charCode;
			public double frameRate;

			public virtual string dispName
			{
				get { return m_dispName; }
				set { m_dispName = value; }
			}
			public virtual string charCode
			{
				get { return m_charCode; }
				set { m_charCode = value; }
			}
		};

		class SingleClipRotateSettingItem : I_GraphSettingItem
		{
			string m_dispName;
			string m_charCode;
			/// <summary>
			/// Quarter turns clockwise; isRotatedSideways treats 90 and 270 as swapping width and
			/// height.
			/// </summary>
			public enum SingleClipRotate
			{
				ROTATE_0 = 0,
				ROTATE_90 = 1,
				ROTATE_180 = 2,
				ROTATE_270 = 3,
			}; 

			public SingleClipRotate rotate_mode; 

			public virtual string dispName
			{
				get { return m_dispName; }
				set { m_dispName = value; }
			}
			public virtual string charCode
			{
				get { return m_charCode; }
				set { m_charCode = value; }
			}
		};

		/// <summary>
		/// 描画スレッドに渡す情報
		/// </summary>
		class DeletageStruct
		{
			Graph m_target;
			/// <summary>
			/// Start creates the instance with false and hands it to the rendering thread; Stop
			/// sets it true before dropping its own references.
			/// </summary>
			bool m_deleted;

			public Graph Target
			{
				get { return m_target; }
				set { m_target = value; }
			}
			public bool Deleted
			{
				get { return m_deleted; }
				set { m_deleted = value; }
			}
		}

		public class AspectRatioSettingItem : I_GraphSettingItem
		{
			public AspectRatioSettingItem(string name, string char_code, int aspect_x, int aspect_y )
			{
				dispName = name;
				charCode = char_code;
				AspectRatioX = aspect_x;
				AspectRatioY = aspect_y;
			}

			string m_dispName;
			string m_charCode;
			/// <summary>
			/// The default entry has 0:0; aspectSettingChanged divides by AspectRatioY only for
			/// indexes above 0, so the zero is never a divisor.
			/// </summary>
			public int AspectRatioX;
			public int AspectRatioY;

			public virtual string dispName
			{
				get { return m_dispName; }
				set { m_dispName = value; }
			}
			public virtual string charCode
			{
				get { return m_charCode; }
				set { m_charCode = value; }
			}

			/// <summary>
			/// Returning the display name means any code that formats the item shows that name.
			/// </summary>
			public override string ToString()
			{
				return dispName;
			}
		};


		/// <summary>
		/// Built once in the static constructor and shared by every graph. Order matters: combo
		/// keys are mapped back to entries by list position, and index 0 is the default entry in
		/// each list.
		/// </summary>
		static List<DeinterlaceSettingItem>		g_deinterlaceSettingList;
		static List<AllFrameRateSettingItem>	g_frameRateSettingList;
		static List<AspectRatioSettingItem>		g_aspectRatioSettingList;
		static List<SingleClipRotateSettingItem> g_singleClipRotateSettingList;

		// パラメータ設定できるように用意
		static Graph()
		{
			g_svDisableDenterlaceListIndex = 5;

			g_aspectRatioSettingList = new List<AspectRatioSettingItem>();
			// The charCode strings serve as the combo keys; createSimpleFileSourceGraph assigns
			// such a key directly (for example "c0-180-cw"), and indexOfKey maps a key back to its
			// position here.
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem(MessageTable.get("textDefault"), "a0-default", 0, 0));
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("4:3", "b0-4:3", 4, 3));
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("16:9", "c0-16:9", 16, 9));
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("16:10", "d0-16:10", 16, 10));
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("3:2", "e0-3:2", 3, 2));
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("5:4", "f0-5:4", 5, 4));
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("1:1", "g0-1:1", 1, 1));
			// AspectRatioX and AspectRatioY are ints, so 2.35:1 is stored as 47:20 (47 / 20 =
			// 2.35).
			g_aspectRatioSettingList.Add(new AspectRatioSettingItem("2.35:1", "h0-47:20", 47, 20));

			g_deinterlaceSettingList = new List<DeinterlaceSettingItem>();
            g_deinterlaceSettingList.Add(new DeinterlaceSettingItem { dispName = MessageTable.get("textDefault"), charCode = "a0-default", deinitelace_mode = DeinterlaceMode.DEFAULT });
            g_deinterlaceSettingList.Add(new DeinterlaceSettingItem { dispName = MessageTable.get("textDeinterlaceON"), charCode = "b0-on", deinitelace_mode = DeinterlaceMode.FORCE_DEINTERLACE });
            g_deinterlaceSettingList.Add(new DeinterlaceSettingItem { dispName = MessageTable.get("textDeinterlaceOFF"), charCode = "c0-off", deinitelace_mode = DeinterlaceMode.NO_DEINTERLACE });

			// The default item keeps the source's own frame rate; frameRateSettingChanged never
			// reads its zero rate.
			g_frameRateSettingList = new List<AllFrameRateSettingItem>();
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = MessageTable.get("textDefault"), charCode = "a0-default", frameRate = 0.0 });
			// Fractional rates are kept exact: 24000/1001 is about 23.976, 30000/1001 about 29.97
			// and 60000/1001 about 59.94.
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "23.976", charCode = "b0-23.976", frameRate = 24000.0 / 1001.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "24", charCode = "c0-24", frameRate = 24.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "25", charCode = "d0-25", frameRate = 25.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "29.97", charCode = "e0-29.97", frameRate = 30000.0 / 1001.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "30", charCode = "f0-30", frameRate = 30.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "50", charCode = "g0-50", frameRate = 50.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "59.94", charCode = "h0-59.94", frameRate = 60000.0 / 1001.0 });
			g_frameRateSettingList.Add(new AllFrameRateSettingItem { dispName = "60", charCode = "i0-60", frameRate = 60.0 });

			g_singleClipRotateSettingList = new List<SingleClipRotateSettingItem>();
			g_singleClipRotateSettingList.Add(new SingleClipRotateSettingItem { dispName = MessageTable.get("textSingleClipRotation0"), charCode = "a0-default"  , rotate_mode = SingleClipRotateSettingItem.SingleClipRotate.ROTATE_0  });
			g_singleClipRotateSettingList.Add(new SingleClipRotateSettingItem { dispName = MessageTable.get("textSingleClipRotation90"), charCode = "b0-90-cw" , rotate_mode = SingleClipRotateSettingItem.SingleClipRotate.ROTATE_90 });
			g_singleClipRotateSettingList.Add(new SingleClipRotateSettingItem { dispName = MessageTable.get("textSingleClipRotation180"), charCode = "c0-180-cw", rotate_mode = SingleClipRotateSettingItem.SingleClipRotate.ROTATE_180 });
			g_singleClipRotateSettingList.Add(new SingleClipRotateSettingItem { dispName = MessageTable.get("textSingleClipRotation270"), charCode = "d0-270-cw", rotate_mode = SingleClipRotateSettingItem.SingleClipRotate.ROTATE_270 });
		}

		/// <summary>
		/// simple_deepCopy
		/// </summary>
		/// <returns>simple_deepCopy () 処理された値</returns>
		public override sealed object deepCopy()
		{
			// Every field is assigned by hand, so a field added to Graph is not carried into
			// copies unless it is also added here.
			var src = this;
			var v = new Graph();

			// コピー先の作成
			v.isSimpleGraph = isSimpleGraph;
			v.Width = Width;
			v.Height = Height;
			// OneFrameTime has to come before Duration, because Duration's setter divides by it to
			// fill privateFrameCount. On a new Graph the frame time is still 0, so setting
			// Duration first would leave the clone's frame count at 0.
			v.OneFrameTime = OneFrameTime;
			v.Duration = Duration;

			v.isInitMedia = src.isInitMedia;

			// 簡易グラフかどうかの値は上記でコピー済み
			v.isLoopPlayMode = src.isLoopPlayMode;
			v.Duration = src.Duration;
			v.hasAudio = src.hasAudio;
			v.hasVisual = src.hasVisual;
			v.Time = src.Time;
			v.ParamList = src.paramDeepCopy();
			v.canPlay = src.canPlay;
			v.audioSetting = src.audioSetting;
			v.privateAudioSetting = src.privateAudioSetting;
			v.StartTime = src.StartTime;
			v.EndTime = src.EndTime;

			// 変形情報
			v.transform = (TransformParam)src.transform.deepCopy();

			// 必ず先にエフェクトをコピーしてからレイヤ
            foreach (var effect in src.PrivateEffectList)
            {
                var effect_copy = (EffectElement)effect.deepCopy();
                // Effects that cannot be copied (deepCopy gives null) are left out.
                if (null != effect_copy)
                    v.AddEffect(effect_copy);
            }
			
			// レイヤとソースをコピー
            foreach (var layer_org in src.privateLayerList)
			{
				// Each copied layer's source is re-parented to the clone, and the layer is given
				// the clone's seekClass, the same object AddInput passes to new layers.
				var layer_copy = (GraphLayer)layer_org.deepCopy();
				if(layer_copy.source != null)
					layer_copy.source.Parent = v;

                layer_copy.seekLockObject = v.seekClass;
				// Added straight to the list rather than through AddInput, so the copied layer
				// keeps its own start point and priority and no new GraphLayer is made.
				v.privateLayerList.Add(layer_copy);
			}


			//******************************
			// 音声用のフェード
			v.privateInPoint = InPoint;
			v.privateOutPoint = OutPoint;
			v.uiVolume = uiVolume;
			// The fade-in end is set first. The clone's fade-out start is still 0, so the first
			// setter pushes it up to the fade-in end, and the second then overwrites it with the
			// source value. Example: In 0, Out 10, fade-in end 3, fade-out start 7 gives (3, 3)
			// after the first call and (3, 7) after the second.
			v.setSoundFadeInEndTime( src.m_sndFadeIn_endTime, InPoint, OutPoint );
			v.setSoundFadeOutStartTime( src.m_sndFadeOut_startTime, InPoint, OutPoint );

			double dsrc_volume;

			// Clamped into [MinVolume, MaxVolume] exactly as the InPointVolume setter would, but
			// written to the field directly.
			dsrc_volume = src.m_soundInPointVolume;
			if (dsrc_volume < MinVolume)
			{
				dsrc_volume = MinVolume;
			}
			else if (MaxVolume < dsrc_volume)
			{
				dsrc_volume = MaxVolume;
			}

			v.m_soundInPointVolume = dsrc_volume;

			dsrc_volume = src.m_soundOutPointVolume;
			if (dsrc_volume < MinVolume)
			{
				dsrc_volume = MinVolume;
			}
			else if (MaxVolume < dsrc_volume)
			{
				dsrc_volume = MaxVolume;
			}

			v.m_soundOutPointVolume = dsrc_volume;


			// トランジション用のフェード
			v.isAutoTransitionMode = src.isAutoTransitionMode;
			// The transition fades use the same two-step order as the sound fades, on the
			// transition fields.
			v.setManualTransitionFadeInEndTime(src.m_transitionTime, InPoint, OutPoint);
			v.setManualTransitionFadeOutStartTime(src.m_transitionFadeOutStartTime, InPoint, OutPoint);

			double dsrc_opacity;

			// Clamped into [MinOpacity, MaxOpacity], matching the ManualOpacity, InPointOpacity
			// and OutPointOpacity setters.
			dsrc_opacity = src.m_manualTransitionOpacity;
			if (dsrc_opacity < MinOpacity)
			{
				dsrc_opacity = MinOpacity;
			}
			else if (MaxOpacity < dsrc_opacity)
			{
				dsrc_opacity = MaxOpacity;
			}

			v.m_manualTransitionOpacity = dsrc_opacity;

			dsrc_opacity = src.m_transitionInPointOpacity;
			if (dsrc_opacity < MinOpacity)
			{
				dsrc_opacity = MinOpacity;
			}
			else if (MaxOpacity < dsrc_opacity)
			{
				dsrc_opacity = MaxOpacity;
			}

			v.m_transitionInPointOpacity = dsrc_opacity;

			dsrc_opacity = src.m_transitionOutPointOpacity;
			if (dsrc_opacity < MinOpacity)
			{
				dsrc_opacity = MinOpacity;
			}
			else if (MaxOpacity < dsrc_opacity)
			{
				dsrc_opacity = MaxOpacity;
			}

			v.m_transitionOutPointOpacity = dsrc_opacity;


			//***********************
			// クローンに直接イベントハンドラを登録する。
			// つけ外しあるのでパラメータを探してから登録しないこと。

			ParamComboBox pcombo;
			// The clone's combo boxes must call the clone's handlers: each -= drops a handler
			// bound to this original graph before the clone's own is added.
			pcombo = (ParamComboBox)v.findParam("Aspect");
			if (null != pcombo)
			{
				pcombo.onDropDownClosed -= aspectSettingChanged;				// 万一登録されてたら困る。			
				pcombo.onDropDownClosed += v.aspectSettingChanged;
			}

			// A Rotation change also goes through aspectSettingChanged, which recomputes the size
			// from both the Aspect and the Rotation combos.
			pcombo = v.findParam("Rotation") as ParamComboBox;
			if (null != pcombo)
			{
				pcombo.onDropDownClosed -= aspectSettingChanged;				// 万一登録されてたら困る。			
				pcombo.onDropDownClosed += v.aspectSettingChanged;
			}

			pcombo = v.findParam("FrameRate") as ParamComboBox;
			if (null != pcombo)
			{
				pcombo.onDropDownClosed -= frameRateSettingChanged;				// 万一登録されてたら困る。
				pcombo.onDropDownClosed += v.frameRateSettingChanged;
			}


			return v;
		}


		/// <summary>
		/// レイヤをグラフに追加する
		/// 追加されるレイヤはグラフのレイヤ順で最背面に置かれる
		/// </summary>
        /// <param name="input">入力側のソース</param>
		public void AddInput(SourceElement input, long in_time, double priority)
		{
			// exit sits in finally, so it runs even if a step below throws.
			enter();
			try
			{
				// A null input always adds a new layer with no source. A non-null one is added
				// only when no layer holds it yet, so adding the same source twice leaves a single
				// layer.
				if (null == input || null == GetInputLayer(input))
				{
					var inputLayer = new GraphLayer( seekClass );
					inputLayer.source = input;
                    inputLayer.Priority = priority;
					inputLayer.setStartPointImidiate(in_time);
                    
                    inputLayer.isInSimpleGraph = isSimpleGraph;
                    
                    // Appended to the end of the list; drawInNomalMode decides the drawing order
                    // by sorting with LayerSort, not by list position.
                    privateLayerList.Add(inputLayer);

					
					// A simple graph clears isInitMedia so that its media is read again; a
					// parent's ControlInstanceResource calls initMedia for a simple graph whose
					// flag is false. A timeline graph instead refits the new source's transform to
					// its own size.
					if ( isSimpleGraph )
					{
						isInitMedia = false;
					}
					else if (null != inputLayer.source)
					{
						inputLayer.source.updateLayerTransform(Width, Height);	// タイトルとかははみ出してるので更新
					}
				
					if (null != input)
					{
                        // A source may belong to one graph only; the assertion checks it had no
                        // parent before this graph claims it.
                        System.Diagnostics.Debug.Assert(input.Parent == null);
						input.Parent = this;
					}
				}
			}
			finally
			{
				exit();
			}
		}

		/// <summary>
		/// レイヤをグラフに追加する
		/// 追加されるレイヤはグラフのレイヤ順で最背面に置かれる
		/// </summary>
        /// <param name="input">入力側のソース</param>
		public override sealed void AddInput(SourceElement input)
		{
			AddInput(input, 0, 0);
		}

		/// <summary>
		/// 指定位置のレイヤを削除する
		/// </summary>
        /// <param name="index">レイヤの位置</param>
        public override sealed void RemoveInput(int index)
		{
			enter();
			try
			{
				// GetInputLayer only asserts the bounds, so in a release build a bad index throws
				// from the list indexer.
				var layer = GetInputLayer(index);
                System.Diagnostics.Debug.Assert(layer != null);
				if(layer.source != null)
				{
                    System.Diagnostics.Debug.Assert(layer.source.Parent != null);
					// The source is detached but not disposed; only the layer is, so the source
					// stays usable, unlike in disposeLayers.
					layer.source.Parent = null;
				}
				privateLayerList.Remove(layer);
				if ( null != layer )
				{
					layer.Dispose();
				}
			}
			finally
			{
				exit();
			}
		}

		/// <summary>
		/// ソース送信側(左側)ソースからレイヤを外す
		/// </summary>
        public override sealed void RemoveInput(SourceElement input)
		{
			enter();
			try
			{
				// If no layer holds input, layer is null: List.Remove(null) returns false and
				// changes nothing, nothing is disposed, and input.Parent is still cleared.
				var layer = GetInputLayer(input);

                System.Diagnostics.Debug.Assert(layer != null);

                privateLayerList.Remove(layer);
				
                if (null != layer)
				{
					layer.Dispose();
					layer = null;
				}

				if ( null != input )
				{
					input.Parent = null;
				}
			}
			finally
			{
				exit();
			}
		}


		/// <summary>
		/// ソース送信側(左側)ソースからレイヤを全て外す
		/// </summary>
        public override sealed void RemoveAllInput()
		{
            // Detaches every source and disposes every layer, then empties the list; the sources
            // themselves stay alive.
            foreach (var layer in privateLayerList)
            {
                var src = layer.source;
                if (src != null)
                {
                    System.Diagnostics.Debug.Assert(src.Parent != null);
                    src.Parent = null;
                }

                if (null != layer)
                {
                    layer.Dispose();
                }
            }

            privateLayerList.Clear();
		}


		/// <summary>
		/// ソース送信側(左側)ソースの数を取得
		/// </summary>
		public override sealed int GetInputCount()
		{
			return privateLayerList.Count;
		}

		/// <summary>
		/// ソース送信側(左側)ソースの取得
        /// GraphLayerからSourceの部分だけ取得する。
		/// </summary>
		public override sealed SourceElement GetInput(int index)
		{
            System.Diagnostics.Debug.Assert(privateLayerList != null);
            System.Diagnostics.Debug.Assert(index < privateLayerList.Count);
            System.Diagnostics.Debug.Assert(privateLayerList[index] != null);
			// Returns the layer's source, which is null for a layer added with a null input.
			return privateLayerList[index].source;
		}


		/// <summary>
		/// 描画の前準備
		/// </summary>
		public override sealed void onPreDraw(DrawSchedule schd)
		{
			// Effects are prepared with the graph's own schedule; layers get converted copies.
			foreach ( var effect in PrivateEffectList )
			{
				effect.onPreDraw(schd);
			}

            foreach ( var layer in privateLayerList )
			{
				// Each layer gets its own copy of the schedule; graphToLayer gives it in layer
				// time.
				var schd2 = (DrawSchedule)(schd.deepCopy());
				// A layer is skipped when it has no source or its source is not at play time in
				// the converted schedule.
				if ( null != layer.source && layer.source.isPlayTime( layer.graphToLayer(schd2) ) )
				{
					layer.source.onPreDraw( layer.graphToLayer(schd2) );
				}
			}
		}


		/// <summary>
		/// 描画する
		/// </summary>
		public override sealed void OnDraw(TargetTexture target, DrawSchedule info)
		{
			// ここは使用されないので描いてはならない。
		}

		/// <summary>
		/// 描画する
		/// </summary>
		public override sealed void Draw( CycleTarget target, DrawSchedule info)
		{
			// Nothing is drawn until resources exist. Simple graphs take drawInSimpleMode and
			// timelines take drawInNomalMode.
			if ( ResourceState.None != InstanceResourceState )
			{
				if (isSimpleGraph)
				{
					drawInSimpleMode(target, info);
				}
				else
				{
					drawInNomalMode(target, info);
				}
			}
		}


		/// <summary>
		/// 自身を描画できるかどうかを取得する
		/// </summary>
		public override sealed bool isReadyToDraw( DrawSchedule schd)
		{
			// Checks stop at the first failure, in this order: playability, play time, created
			// resources, every effect, then every layer whose source is playing at its converted
			// time.
			if (false == canPlay)
			{
				return false;
			}

			if (false == isPlayTime(schd))
			{
				return false;
			}

			if (InstanceResourceState != ResourceState.Created)
			{
				return false;
			}

			foreach ( var effect in PrivateEffectList )
			{
				if (false == effect.isReadyToDraw(schd))
					return false;
			}

            foreach ( var layer in privateLayerList )
			{
				var schd2 = (DrawSchedule)(schd.deepCopy());
				// The child sees isParentPlayTime as true only when this graph is at play time and
				// the incoming schedule also said so; the root starts the chain with true in
				// prepareNextFrame.
				schd2.isParentPlayTime = (isPlayTime(schd) & schd2.isParentPlayTime);
				if ( null != layer.source && layer.source.isPlayTime(layer.graphToLayer( schd2 )) )
				{
					if (false == layer.source.isReadyToDraw( layer.graphToLayer(schd2) ) )
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// 事前描画の可能な場合必ずtrueを返す。盲目的描画はfalse
		/// </summary>
		public override sealed bool isResourceReady(DrawSchedule schd)
		{
			if (false == canPlay)
			{
				return false;
			}

			// Unlike isReadyToDraw, being outside play time is not a failure here; created
			// resources are required only while this graph is at its play time.
			if (isPlayTime(schd) && InstanceResourceState != ResourceState.Created)
			{
				return false;
			}

			foreach ( var effect in PrivateEffectList )
			{
				if (false == effect.isResourceReady(schd))
				{
					return false;
				}
			}

            foreach (var layer in privateLayerList)
			{
				var schd2 = (DrawSchedule)(schd.deepCopy());
				schd2.isParentPlayTime = (isPlayTime(schd) & schd2.isParentPlayTime);
				// Every layer with a source is asked, whether or not it plays at this time; the
				// converted schedule carries that through isParentPlayTime.
				if (null != layer.source && !layer.source.isResourceReady(layer.graphToLayer(schd2)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// オーディオを描画する
		/// </summary>
		public override sealed AudioPacket onRenderAudio(DrawSchedule info)
		{
			// This override yields no audio; renderAudio builds the graph's packets.
			return null;
		}

		/// <summary>
		/// オーディオを描画する
		/// </summary>
		public override sealed AudioPacket renderAudio( DrawSchedule info )
        {
			AudioPacket packet = null;

			if (isSimpleGraph)
			{
				// For a simple graph, uiVolume is reloaded from the Volume param's non-animated
				// value before each packet, so a change in that param applies to the next packet.
				foreach ( var para in ParamList )
				{
					if (para.Name.CompareTo(Graph.ParamVolumeName) == 0)
					{
						var param = (ParamDouble)para;
						uiVolume = param.ValueNotAnimated;
					}
				}

                // A simple graph with no layers yields no packet.
                if (privateLayerList.Count > 0)
                {
                    packet = simpleRendering(info);
                }
			}
			else
			{
				packet = timelineRendering(info);
			}

			// 再生停止中は無音のパケットを渡して、Audioをリセットさせる。
			if ( info.isRootElement )
			{
				// When the root is not playing forward, the first stopped call records the time.
				// If a packet was rendered, is_Stopping is set and, once 0.2 s have passed, a
				// single reset packet replaces the output. If no packet came, a reset packet goes
				// out at once, only once until play resumes. Entering PLAY_FORWARD again clears
				// all three flags.
				if (State != PlayState.PLAY_FORWARD)
				{
					if ( false == is_Stopping )
					{
						start_time_of_being_stopping = NanoClock.Now;
						if ( null != packet )
						{
							is_Stopping = true;
						}
						else if ( false == is_send_reset )
						{
							packet = new AudioPacket();
							packet.needReset = true;
							is_send_reset = true;
						}
					}
					else if ( false == is_sent_reset_to_being_stopping )
					{
						if ( 200 * 1000000 < ( NanoClock.Now - start_time_of_being_stopping ) )	// 再生停止してから0.2秒停止中
						{
							packet = new AudioPacket();
							packet.needReset = true;
							is_sent_reset_to_being_stopping = true;
						}
					}
				}
				else
				{
					is_Stopping = false;
					is_sent_reset_to_being_stopping = false;			// Stopの状態が変わったらリセットしてよし					
					is_send_reset = false;								// 状態戻ったのでリセット しなおし
				}
			}

			return packet;
        }



		/// <summary>
		/// 音声のフェードイン・フェードアウトをかける
		/// </summary>
		public void fadeInOut( AudioPacket packet, long packet_startTime )
		{
			long fillInEndTime;
			double volume = uiVolume;
			double fadein_from = volume;
			double fadein_to = volume;
			double fadeout_from = volume;
			double fadeout_to = volume;

			int iNormalPositionLastPosition = 0;
			// The defaults mean no fade-in samples (0) and a fade-out starting past the last
			// sample (sampleCount), that is, the whole packet at uiVolume.
			int iFadeOutStartPosition = packet.sampleCount;

            // The packet's end time in nanoseconds: sample frames divided by samplesPerSec, where
            // numChannels cancels out. Example: 480 samples at 48000 Hz starting at 1,000,000,000
            // end at 1,010,000,000, 10 ms later.
            fillInEndTime = (long)((double)(packet.sampleCount * packet.numChannels * 1000000000L) / (packet.samplesPerSec * packet.numChannels)) + packet_startTime;

			// フェードイン処理
			if ( m_sndFadeIn_endTime - InPoint > 0 )
			{

				// The fade-in counts only if its end lies after InPoint. If the whole packet lies
				// inside it, the level ramps over every sample; if the packet straddles the end,
				// only the samples before the end ramp, and fadein_to stays at uiVolume.
				if (fillInEndTime <= m_sndFadeIn_endTime )
				{
					// パケット全域がフェードイン期間中
					fadein_from = GetFadeVolume(packet_startTime);
					fadein_to   = GetFadeVolume(fillInEndTime);
					iNormalPositionLastPosition = packet.sampleCount;
				}
				else if ( packet_startTime <= m_sndFadeIn_endTime && m_sndFadeIn_endTime < fillInEndTime )
				{
					// 混在
					fadein_from = GetFadeVolume(packet_startTime);
					// The sample where the fade-in ends, found by the share of time: 480 samples
					// over 10 ms with the fade ending 2.5 ms in gives 480 * 0.25 = 120.
					iNormalPositionLastPosition = (int)(packet.sampleCount * ( ( m_sndFadeIn_endTime - packet_startTime ) / (double)(fillInEndTime - packet_startTime)) );
				}
			}

			// フェードアウト処理
			if ( OutPoint - ( m_sndFadeOut_startTime )  > 0 )
			{
				// A packet ending before the fade-out start needs nothing. A straddling packet
				// starts the fade at the proportional sample and ramps to the level at its end. A
				// packet wholly inside ramps from sample 0 between its start and end levels,
				// floored at 0.
				if (  fillInEndTime <= m_sndFadeOut_startTime )
				{
					// 平常期間で終わるので特に処理は不要
				}
				else if ( packet_startTime <= m_sndFadeOut_startTime && m_sndFadeOut_startTime < fillInEndTime )
				{
					// 混在
					fadeout_to = GetFadeVolume(fillInEndTime);
					iFadeOutStartPosition = (int)(packet.sampleCount * ( ( m_sndFadeOut_startTime - packet_startTime ) / (double)(fillInEndTime - packet_startTime)) );
				}
				else
				{
					// パケット全域がフェードアウト期間中
					fadeout_from = GetFadeVolume(packet_startTime);
					fadeout_to = GetFadeVolume(fillInEndTime);
					if (fadeout_from < 0.0)
					{
						fadeout_from = 0.0;
					}
					if (fadeout_to < 0.0)
					{
						fadeout_to = 0.0;
					}
					iFadeOutStartPosition = 0;
				}
			}


			// フェードインもアウトも発生せず
			if ( fadein_from == 1.0 && fadein_to == 1.0 && fadeout_from == 1.0 && fadeout_to == 1.0 )
			{
				// 何もしない
			}
			else
			{
				// Reached whenever any of the four levels differs from 1.0, so a uiVolume other
				// than 1.0 with no fade still comes through here and sets the packet's level.
				packet.fadeInOut( fadein_from, fadein_to, fadeout_from, fadeout_to, iNormalPositionLastPosition, iFadeOutStartPosition );
			}
		}

        public override sealed void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			// Keeps the latest audio setting. It creates this graph's resources only while the
			// state is None, then recurses into the layers and the effects.
			privateAudioSetting = setting;
			if (ResourceState.None == InstanceResourceState)
			{
				System.Diagnostics.Debug.Assert( true == hasVisual || true == hasAudio );

				OnCreateInstanceResource(schd, setting);
			}
			foreach (var layer in privateLayerList)
			{
				// A simple graph on a timeline layer takes its media information as the root one
				// does in renderingLoop, and is left alone until it has; then its layer is fitted
				// to its real size.
				var graph = layer.source as Graph;
				if (null != graph && graph.isSimpleGraph && false == graph.isInitMedia)
				{
					graph.initMedia();
					// initMedia may leave isInitMedia false; the layer is then skipped for this
					// call and tried again on the next.
					if (false == graph.isInitMedia)
					{
						continue;
					}
					graph.updateLayerTransform(Width, Height);
				}

				var time = (DrawSchedule)( schd.deepCopy() );
				time.isParentPlayTime = (isPlayTime(time) & time.isParentPlayTime);						// グラフ側の再生時刻であれば子供はレイヤ１つの再生時間以下になっている。
				if (layer != null && false == isSimpleGraph)
				{
					// For a timeline, a layer's timeToInPoint is the render time minus its start
					// point: a render time of 5 s on a layer starting at 2 s gives 3 s.
					// adjustLayerSchedule applies the same rule.
					time.timeToInPoint = time.renderTime - layer.StartPoint;
				}
				layer.ControlInstanceResource(time, setting);

			}

			// Effects get the graph's own schedule, not a per-layer copy.
			foreach ( var effect in PrivateEffectList )
			{
				effect.ControlInstanceResource(schd, setting);
			}
		}

        public override sealed void ClearInstanceResource()
		{
			// Children are cleared first (effects, then layers), then the graph's own resources.
			// Null lists and entries are skipped; disposal nulls privateLayerList, for example.
			var effectList = PrivateEffectList;
			if (null != effectList)
			{
				foreach ( var effect in effectList )
				{
					if ( null != effect ) effect.ClearInstanceResource();
				}
			}
			var layerList = privateLayerList;
			if (null != layerList)
			{
				foreach ( var layer in layerList )
				{
					if ( null != layer ) layer.ClearInstanceResource();
				}
			}

			OnClearInstanceResource();
		}
		//******************************************************
		//              以下　初期処理とか終了処理とか
		//******************************************************

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Graph()
			: base()
		{
			// init_end turns true only after every assignment. If one throws, finally runs
			// base.Dispose(true) and the exception still propagates.
			bool init_end = false;
			try
			{
				privateLayerList = new List<GraphLayer>();
				canPlay = true;			// 再生機能初期値はON
				isInitMedia = false;	// 画像 or 動画の初期化が終わってるかどうか。
				isLoopPlayMode = true;
				privateState = PlayState.STOP;	// A new graph is stopped until Start.
				is_UseProjectResolutionMode = true;

				// lockPrivateState guards play and pause requests and seekClass guards seek
				// requests; prepareNextFrame takes seekClass first, then lockPrivateState.
				lockPrivateState = new object();
				seekClass = new object();

				m_levelLeft = 0.0;
				m_levelRight = 0.0;
				m_levelMax = 0.0;

				uiVolume = 1.0;

				m_isRendering = false;
				m_renderedFrameCount = 0;
				m_lastRenderedTime = 0;


				//***********************
				// 初期化

				Info.Name = Graph.SimpleGraphTextTitle;
				Info.Auth = "DravoNia";
				Info.DetailInfo = "graph";
				Info.CharCode = "DravoNia.Graph";


				//********
				Info.MajorVersion = 1;
				Info.MinorVersion = 0;
				Info.BuildVersion = 0;

				m_audioSyncTime = 0;
				m_audioSyncSamples = 0;
				m_videoSyncTime = 0;
				m_videoSyncFrames = 0;
				m_loopCount = 0;
				m_lastCheckedTime = 0;
				m_isLoopedBack = false;

				isAutoTransitionMode = true;

				// The manual opacity starts at MaxOpacity, 1.0 by default; the clamp changes it
				// only if the static limits were set so that MaxOpacity < MinOpacity.
				double opacity = MaxOpacity;
				if(opacity < MinOpacity)
				{
					opacity = MinOpacity;
				}
				else if(MaxOpacity < opacity)
				{
					opacity = MaxOpacity;
				}
				m_manualTransitionOpacity = opacity;


				//** 再生速度
				play_speed = PlaySpeedNormal;

				singleClipRotate = SingleClipRotateSettingItem.SingleClipRotate.ROTATE_0;

				//********

				init_end = true;
			}
			finally
			{
				if (false == init_end)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// ファイナライズ時の後始末
		/// </summary>
		void Dispose_impl()
		{
			// Finalizer path (disposing is false): logs and drops the list reference without
			// touching layers or sources.
			var now = System.DateTime.Now;
			Debug.Print("Finalize : Graph " + now.ToString());
			privateLayerList = null;
		}

		/// <summary>
		/// レイヤとソースを破棄する
		/// </summary>
		void disposeLayers()
		{
			// Unlike RemoveInput, this disposes each layer's source as well as the layer, so a
			// disposed graph takes its sources with it.
			var layerList = privateLayerList;
			if (null != layerList)
			{
				foreach (GraphLayer layer in layerList)
				{
					if(null != layer.source)
					{
						System.IDisposable v = layer.source;
						if(null != v)
						{
							v.Dispose();
						}
						layer.source = null;
					}
					if (null != layer)
					{
						layer.Dispose();
					}
				}
			}

			var now = System.DateTime.Now;
			Debug.Print("Finalize : Graph " + now.ToString());

			// With the list nulled, later ClearInstanceResource and Stop calls skip their layer
			// loops.
			privateLayerList = null;
		}

		protected sealed override void Dispose(bool disposing)
		{
			// With disposing true, layers and sources are released before the base; with false,
			// only the finalizer cleanup runs. In both cases base.Dispose runs in finally.
			if (disposing)
			{
				try
				{
					disposeLayers();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					Dispose_impl();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
	}
}
