/*
 * Holds the graph's events and its fade and transition settings, and reacts to the simple graph's
 * combo boxes. Each pair of fade setters clamps its time into [in, out] and moves the other bound,
 * so the fade-in end never passes the fade-out start; volumes and opacities are clamped to the
 * static ranges. aspectSettingChanged and frameRateSettingChanged recompute the size or the rate
 * from the first layer's source, then stop the root graph and bring it back to its previous state.
 * resetMediaInfo and setProxyFileUri clear isInitMedia so that the media is set up again.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;

namespace melvimex
{
	/// <summary>
	/// 再生設定とフェード
	/// </summary>
	public sealed partial class Graph : MixElement
	{
		/// <summary>
		/// Tracks the number of add and remove calls made on onRendered.
		/// </summary>
		int onRenderedHandlerCount;

		private event GraphRenderedHandler internalOnRendered;

		/// <summary>
		/// イベント
		/// </summary>
		public event GraphRenderedHandler onRendered
		{
			add
			{
				++onRenderedHandlerCount;
				internalOnRendered += value;
			}

			remove
			{
				--onRenderedHandlerCount;
				internalOnRendered -= value;
			}
		}

		public event GraphStartRenderingHandler onStartRendering;
		public event GraphStopRenderingHandler onStopRendering;
		public event GraphNotSupportedFileHandler onNotSupportedFile;
		public event GraphErrorHandler onRenderingError;
		public event GraphReachedPlayEndTimeHandler onReachedPlayEndTime;


		/// <summary>
		/// メディアのソースの動画単品かどうかを返す。プロジェクトの保存時の処理の分岐用。
		/// </summary>
		/// <returns></returns>
		public override bool isMovieSource
		{
			get
			{
				// A simple graph answers for its first source and reports true when it has no
				// layers; a timeline graph always reports true.
				if ( true == isSimpleGraph ) {
					
					var layerList = privateLayerList;
					if(null == layerList) {
						return false;
					}

					if (layerList.Count > 0) {
						return privateLayerList[0].source.isMovieSource;
					}else {
						return true;
					}
				}else {
					return true;
				}
			}
		}

		bool privateCanPlay;
		/// <summary>
		/// 再生できるかどうか
		/// </summary>
		public bool canPlay
		{
			get
			{
				return privateCanPlay;
			}
			set
			{
				privateCanPlay = value;
			}

		}

		bool privateIsLoopPlayMode;
		public bool isLoopPlayMode
		{
			get
			{
				return privateIsLoopPlayMode;
			}
			set
			{
				privateIsLoopPlayMode = value;
			}
		}

		/// <summary>
		/// Sound fade-in end and fade-out start, as absolute times between InPoint and OutPoint;
		/// the setters below keep the fade-in end at or before the fade-out start.
		/// </summary>
		long m_sndFadeIn_endTime;
		long m_sndFadeOut_startTime;
		double m_soundInPointVolume;
		double m_soundOutPointVolume;
		/// <summary>
		/// The transition counterparts, read by getFadeOpacity and calcManualTransition.
		/// </summary>
		long m_transitionTime;
		long m_transitionFadeOutStartTime;
		double m_manualTransitionOpacity;
		double m_transitionInPointOpacity;
		double m_transitionOutPointOpacity;

		// サウンドのフェードインが何秒で終わるか
		public long SoundFadeInEndTime
		{
			get
			{
				return m_sndFadeIn_endTime;
			}
		}
		// サウンドのフェードアウトが 開始が何秒か
		public long SoundFadeOutStartTime
		{
			get
			{
				return m_sndFadeOut_startTime;
			}
		}
		/// <summary>
		/// サウンドのフェードインが何秒で終わるか
		/// </summary>
		/// <param name="set_time">設定する時刻</param>
		/// <param name="in_time">inpoint</param>
		/// <param name="out_time">outpoint</param>
		public void setSoundFadeInEndTime( long set_time, long in_time, long out_time)
		{
			// Example with in 0, out 10 and a current fade-out start of 5: set 3 gives (3, 5); set
			// 7 gives (7, 7), pushing the fade-out start; set 12 gives (10, 10); set -1 gives (0,
			// 5).
			long trans_fade_end_time = set_time;
			long trans_fade_start_time = m_sndFadeOut_startTime;
			{
				// InPointより手前で終わらせない
				if (set_time < in_time)
				{
					trans_fade_end_time = in_time;
				}
				// OutPointより後で終わらせない。
				else if (out_time < set_time)
				{
					trans_fade_end_time = out_time;
					trans_fade_start_time = out_time;
				}
				// フェードインしている間にフェードアウトするのは　ダメ
				else if (trans_fade_start_time < set_time)
				{
					trans_fade_start_time = set_time;
				}
			}

			m_sndFadeIn_endTime = trans_fade_end_time;
			m_sndFadeOut_startTime = trans_fade_start_time;
		}

		/// <summary>
		/// サウンドのフェードアウトが何秒で開始するか
		/// </summary>
		/// <param name="set_time">設定する時刻</param>
		/// <param name="in_time">inpoint</param>
		/// <param name="out_time">outpoint</param>
		public void setSoundFadeOutStartTime(long set_time, long in_time, long out_time)
		{
			// Example with in 0, out 10 and a current fade-in end of 4: set 6 gives (4, 6); set 2
			// gives (2, 2), pulling the fade-in end back; set -1 gives (0, 0); set 12 gives (4,
			// 10).
			long trans_fade_end_time = m_sndFadeIn_endTime;
			long trans_fade_start_time = set_time;
			{
				// InPointより手前で始めない
				if (set_time < in_time)
				{
					trans_fade_end_time = in_time;
					trans_fade_start_time = in_time;
				}
				// OutPointより後で始めない。
				else if (out_time < set_time)
				{
					trans_fade_start_time = out_time;
				}
				// フェードインしている間にフェードアウトするのは　ダメ
				else if (set_time < trans_fade_end_time)
				{
					trans_fade_end_time = set_time;
				}
			}

			m_sndFadeIn_endTime = trans_fade_end_time;
			m_sndFadeOut_startTime = trans_fade_start_time;
		}


        
		/// <summary>
		/// InPoint のボリューム
		/// </summary>
		public double InPointVolume
		{
			get
			{
				return m_soundInPointVolume;
			}

			set
			{
				// With the default limits, -0.5 is stored as 0.0 and 3.0 as 2.0.
				if (value < Graph.MinVolume)
				{
					value = Graph.MinVolume;
				}
				else if (Graph.MaxVolume < value)
				{
					value = Graph.MaxVolume;
				}

				m_soundInPointVolume = value;
			}
		}

		/// <summary>
		/// OutPoint のボリューム
		/// </summary>
		public double OutPointVolume
		{
			get
			{
				return m_soundOutPointVolume;
			}

			set
			{
				if (value < Graph.MinVolume)
				{
					value = Graph.MinVolume;
				}
				else if (Graph.MaxVolume < value)
				{
					value = Graph.MaxVolume;
				}

				m_soundOutPointVolume = value;
			}
		}


		/// <summary>
		/// 画面から指示されたボリューム設定にフェードインアウトをかけた最終結果を取得する。
		/// </summary>
		/// <param name="now">現在時刻[nanosecond]</param>
		/// <returns></returns>
		public double GetFadeVolume(long now)
		{
			return getFadeVolume(now);
		}


		//******************
		//    マニュアル
		//******************
		/// <summary>
		/// トランジションのフェードイン終了時刻を取得する
		/// </summary>
		public long ManualTransitionFadeInEndTime
		{
			get
			{
				return m_transitionTime;
			}
		}
		/// <summary>
		/// トランジションのフェードアウト開始時刻を取得する
		/// </summary>
		public long ManualTransitionFadeOutStartTime
		{
			get
			{
				return m_transitionFadeOutStartTime;
			}
		}
		/// <summary>
		/// トランジションのフェードイン終了時刻を設定する
		/// </summary>
		/// <param name="set_time">設定する時刻</param>
		/// <param name="in_time">inpoint</param>
		/// <param name="out_time">outpoint</param>
		public void setManualTransitionFadeInEndTime(long set_time, long in_time, long out_time)
		{
			// Same clamping rules as setSoundFadeInEndTime, on m_transitionTime and
			// m_transitionFadeOutStartTime.
			long trans_fade_end_time = set_time;
			long trans_fade_start_time = m_transitionFadeOutStartTime;
			{
				// InPointより手前で終わらせない
				if (set_time < in_time)
				{
					trans_fade_end_time = in_time;
				}
				// OutPointより後で終わらせない。
				else if (out_time < set_time)
				{
					trans_fade_end_time = out_time;
					trans_fade_start_time = out_time;
				}
				// フェードインしている間にフェードアウトするのは　ダメ
				else if (trans_fade_start_time < set_time)
				{
					trans_fade_start_time = set_time;
				}
			}

			m_transitionTime = trans_fade_end_time;
			m_transitionFadeOutStartTime = trans_fade_start_time;
		}
		/// <summary>
		/// トランジションのフェードアウト開始時刻を設定する
		/// </summary>
		/// <param name="set_time">設定する時刻</param>
		/// <param name="in_time">inpoint</param>
		/// <param name="out_time">outpoint</param>
		public void setManualTransitionFadeOutStartTime(long set_time, long in_time, long out_time)
		{
			// Same clamping rules as setSoundFadeOutStartTime, on the transition fields.
			long trans_fade_end_time = m_transitionTime;
			long trans_fade_start_time = set_time;
			{
				// InPointより手前で始めない
				if (set_time < in_time)
				{
					trans_fade_end_time = in_time;
					trans_fade_start_time = in_time;
				}
				// OutPointより後で始めない。
				else if (out_time < set_time)
				{
					trans_fade_start_time = out_time;
				}
				// フェードインしている間にフェードアウトするのは　ダメ
				else if (set_time < trans_fade_end_time)
				{
					trans_fade_end_time = set_time;
				}
			}
			m_transitionTime = trans_fade_end_time;
			m_transitionFadeOutStartTime = trans_fade_start_time;
		}
				
		/// <summary>
		/// 不透明度を指定
		/// </summary>
		public double ManualOpacity
		{
			get
			{
				return m_manualTransitionOpacity;
			}

			set
			{
				if(value < Graph.MinOpacity)
				{
					value = Graph.MinOpacity;
				}
				else if(Graph.MaxOpacity < value)
				{
					value = Graph.MaxOpacity;
				}

				m_manualTransitionOpacity = value;
			}
		}

		/// <summary>
		/// InPoint の不透明度
		/// </summary>
		public double InPointOpacity
		{
			get
			{
				return m_transitionInPointOpacity;
			}

			set
			{
				if (value < Graph.MinOpacity)
				{
					value = Graph.MinOpacity;
				}
				else if (Graph.MaxOpacity < value)
				{
					value = Graph.MaxOpacity;
				}

				m_transitionInPointOpacity = value;
			}
		}

		/// <summary>
		/// OutPoint の不透明度
		/// </summary>
		public double OutPointOpacity
		{
			get
			{
				return m_transitionOutPointOpacity;
			}

			set
			{
				if (value < Graph.MinOpacity)
				{
					value = Graph.MinOpacity;
				}
				else if (Graph.MaxOpacity < value)
				{
					value = Graph.MaxOpacity;
				}

				m_transitionOutPointOpacity = value;
			}
		}


		/// <summary>
		/// 画面から指示された不透明度設定にフェードインアウトをかけた最終結果を求める。
		/// </summary>
		/// <param name="now">現在時刻[nanosecond]</param>
		/// <returns></returns>
		public double GetFadeOpacity(long now)
		{
			return getFadeOpacity(now);
		}

		public double PlaySpeed
		{
			get
			{
				return play_speed;
			}
		}

		/// <summary>
		/// アスペクト比・回転の設定変更
		/// </summary>
		/// <param name="sender"></param>
		public void aspectSettingChanged(ParamComboBox sender)
		{
			if (isSimpleGraph)
			{
				enter();
				try
				{
					var source = privateLayerList[0].source;
					if ( null != source)
					{
						// The old size is kept so the translation can be re-centred after the
						// resize.
						int oldWidth = Width;
						int oldHeight = Height;

						
						// アスペクト比の指定
						{
							ParamComboBox combo = findParam("Aspect") as ParamComboBox;
							if (null != combo)
							{
								int index = combo.indexOfKey( combo.ValueNotAnimated );
								// Index 0 (the default) or anything outside 1 to Count - 1 keeps
								// the source's size. Otherwise the height is kept and the width is
								// height * X / Y in integer division: 1080 rows give 1440 at 4:3
								// and 2538 at 47:20.
								if (g_aspectRatioSettingList.Count > index && index > 0)
								{
									Height = source.Height;
									
									int calc_tmp = source.Height * g_aspectRatioSettingList[index].AspectRatioX;
	
									Width = calc_tmp / g_aspectRatioSettingList[index].AspectRatioY;
								}
								else
								{
									Height = source.Height;
									Width = source.Width;
								}
							}
						}



						// 回転の指定
						{
							ParamComboBox combo = findParam("Rotation") as ParamComboBox;
							if (null != combo)
							{
								int index = combo.indexOfKey(combo.ValueNotAnimated);
								var setting = g_singleClipRotateSettingList[index];

								// 90 and 270 swap the width and height just computed, so 1440x1080
								// becomes 1080x1440.
								if (isRotatedSideways(setting.rotate_mode))
								{
									var tmp = Height;
									Height = Width;
									Width = tmp;
								}
							}
						}
						
						// The old anchor is kept while the anchor moves to the new centre, and
						// vector gets the anchor's move minus half the size change. With the
						// anchor at the old centre 960 and a width change from 1920 to 1440: (720
						// - 960) - (1440 - 1920) / 2 = 0, so the translation is unchanged.
						using (var tmpTransform = new Vector2(transform.anchorPoint.ValueNotAnimated))
						{
							transform.anchorPoint.ValueNotAnimated.x = Width * 0.5f;
							transform.anchorPoint.ValueNotAnimated.y = Height * 0.5f;

							// 表示位置を中央合わせにする
							var vector = transform.translate.ValueNotAnimated;

							vector.x = (float)(((double)transform.anchorPoint.ValueNotAnimated.x - tmpTransform.x) - ( Width - oldWidth ) * 0.5 + vector.x);
							vector.y = (float)(((double)transform.anchorPoint.ValueNotAnimated.y - tmpTransform.y) - ( Height - oldHeight ) * 0.5 + vector.y);

							// 接続先へ通知
							Graph root;
							// Climbs Parent to the outermost graph, which is the one restarted.
							for (root = this; null != (Graph)root.Parent; root = (Graph)root.Parent)
							{
							}
							if (null != root)
							{
								// 再生中なら止めて、始めて再生する。
								PlayState state = root.State;
								// Stop drops all instance resources, which the next
								// ControlInstanceResource rebuilds. The previous PLAY or PAUSE
								// state is then restored, PAUSE through Pause, which starts
								// playback and requests the pause; a stopped root stays stopped.
								root.Stop();
								if (PlayState.PLAY_FORWARD == state)
								{
									root.Start();
								}
								else if (PlayState.PAUSE == state)
								{
									root.Pause();
								}
							}
						}
					}
				}
				finally
				{
					exit();
				}
			}
		}

		/// <summary>
		/// フレームレートの設定変更
		/// </summary>
		/// <param name="sender"></param>
		public void frameRateSettingChanged(ParamComboBox sender)
		{
			if (isSimpleGraph)
			{
				enter();
				try
				{
					var source = privateLayerList[0].source;
					if (null != source)
					{

						// フレームレートの指定
						{
							// Index 0 (default) or an unknown key uses the source's own frame rate.
							int index = sender.indexOfKey(sender.ValueNotAnimated);
							// Setting FrameRate also recomputes OneFrameTime, for example 25 gives
							// 40,000,000 ns.
							if (g_frameRateSettingList.Count > index && index > 0)
							{
								FrameRate = g_frameRateSettingList[index].frameRate;
							}
							else
							{
								FrameRate = source.FrameRate;
							}
						}
						// 接続先へ通知
						Graph root;
						// The root is restarted as in aspectSettingChanged.
						for (root = this; null != (Graph)root.Parent; root = (Graph)root.Parent)
						{
						}
						if (null != root)
						{
							// 再生中なら止めて、始めて再生する。
							PlayState state = root.State;
							root.Stop();
							if (PlayState.PLAY_FORWARD == state)
							{
								root.Start();
							}
							else if (PlayState.PAUSE == state)
							{
								root.Pause();
							}
						}


					}
				}
				finally
				{
					exit();
				}
			}
		}


		public override bool isTextSource
		{
			get
			{
				// Only a simple graph with at least one layer answers for its first source;
				// everything else reports false.
				if(true == isSimpleGraph && privateLayerList.Count > 0)
				{
					return privateLayerList[0].source.isTextSource;
				}
				return false;
			}
		}

		public void resetMediaInfo()
		{
			// シンプルグラフで呼ばれる
			Debug.Assert(true == isSimpleGraph);
			FileSourceElement fileSource;

			// cond is 1 only with exactly one layer; a simple graph is expected to hold a single
			// file source.
			byte cond = (byte)((1 == privateLayerList.Count) ? 1 : 0);
			Debug.Assert(cond != 0);			// ファイルソースしかありえない

			enter();
			try
			{
				// With the flag cleared, a parent's ControlInstanceResource calls initMedia again
				// for this graph.
				isInitMedia = false;
				fileSource = privateLayerList[0].source as FileSourceElement;
				if(null != fileSource)
				{
					fileSource.resetMediaInfo();
				}
			}
			finally
			{
				exit();
			}

		}
		public void setProxyFileUri(string proxy_uri)
		{
			Debug.Assert(isSimpleGraph);
			if (isSimpleGraph)
			{
				enter();
				try
				{
					// The media info is reset and the flag cleared before the new proxy URI is
					// stored, so initialisation runs again.
					isInitMedia = false;
					var fileSource = privateLayerList[0].source as FileSourceElement;
					if ( null != fileSource )
					{
						fileSource.resetMediaInfo();
						fileSource.proxyFileUri = proxy_uri;
					}
				}
				finally
				{
					exit();
				}
			}
		}
	}
}
