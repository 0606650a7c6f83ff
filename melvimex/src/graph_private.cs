/*
 * Holds the graph's playback state and drives it. Start, Pause, Stop and StartStrictMode change
 * State and create or drop a named rendering thread, while the seek calls only record a pending
 * request (isAlreadySeeked, seekTime, seekMode) under seekClass. prepareNextFrame, called for each
 * frame, applies pending play or pause requests under lockPrivateState, advances Time from the
 * wall clock (preview) or from a frame counter (strict mode), loops or pauses at the end, applies
 * any pending seek and builds currentSchedule. The timing properties tie Duration, FrameCount,
 * FrameRate and OneFrameTime together in nanoseconds, and the factories build one-file simple
 * graphs and timeline graphs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Media;

namespace melvimex
{
	public sealed partial class Graph : MixElement
	{
		List<GraphLayer> privateLayerList;		///< 包含下にあるレイヤのリスト

		long m_playtime_basetime_output;		///< 再生の基準になる時刻（高分解能）
		long m_playtime_basetime_current;		///< 再生の基準になる時刻（現在再生時刻）

		long m_last_nomalize_nanosec;

		long m_svTotalOffsetTimeDiff;			///< トータルの補正時間

		bool is_at_play_preview;				///< プレビュー再生中かどうか
		bool is_logo_play;						///< ロゴを表示するかどうか
		bool isStrictMode;						///< 厳密モードで出力中かどうか
		bool isJustAfterPlay;					///< 再生開始直後かどうか
		bool _LoopBackFlag;						///< ループバックしたかどうか

		object lockPrivateState;				///< 状態用のロック
		object seekClass;						///< シーク用のロック

		/// <summary>
		/// Start and StartStrictMode set both fields together and Stop clears both; while a thread
		/// is held, Start does not create a second one.
		/// </summary>
		Thread _RenderThreadInst;
		DeletageStruct _RenderingThreadTargetInstance;

		DrawSchedule currentSchedule;			///< 現在のフレームの描画スケジュール

		bool m_isRenderPending;
		bool m_isRendering;
		int m_renderedFrameCount;
		long m_lastRenderedTime;

		long m_audioSyncTime;
		long m_audioSyncSamples;
		long m_videoSyncTime;
		long m_videoSyncFrames;
		int m_loopCount;
		long m_lastCheckedTime;
		bool m_isLoopedBack;

		/// <summary>
		/// Stop-detection state for renderAudio. is_Stopping and start_time_of_being_stopping time
		/// the wait before a delayed reset, and the two reset flags let each kind of reset packet
		/// go out once per stop; a seek clears all of them except is_send_reset.
		/// </summary>
		bool is_Stopping;
		long start_time_of_being_stopping;
		bool is_sent_reset_to_being_stopping;
		bool is_send_reset;						///< 音声ハードウェアのリセットを通知済みかどうか
		bool is_sound_started;

		AudioSetting privateAudioSetting;

		double m_levelLeft;
		double m_levelRight;
		double m_levelMax;
		double m_levelAverage;
		int m_levelSampleCount;

		bool is_UseProjectResolutionMode;

		SingleClipRotateSettingItem.SingleClipRotate singleClipRotate;

		/// <summary>
		/// Normally changed through State, whose setter raises isJustAfterPlay on entering
		/// PLAY_FORWARD; writing this field directly skips that.
		/// </summary>
		public PlayState privateState;
		bool privateIsSimpleGraph;


		/// <summary>
		/// play_speed再生速度
		/// </summary>
		double play_speed;						///< 再生速度ファクター
		/// <summary>
		/// play_speed 設定する
		/// </summary>
		double playSpeed
		{
			get
			{ 
				return play_speed;
			}
			set
			{
				play_speed = value;
			}
		}

		/// <summary>
		/// 再生速度の確認
		/// </summary>
		bool checkPlaySoundSpeedFactor()
		{
			// After this call srcSpeed is 1.0 and the result is false, so speed_changed in
			// prepareNextFrame is false and renderTime equals Time; play_speed is applied
			// separately.
			srcSpeed = 1.0;
			return false;
		}


		/// <summary>
		/// 再生基準時間を設定する
		/// </summary>
		/// <param name="start_time">開始時刻[nanosecond]</param>
		void setPlayBaseTime(long start_time)
		{
			// Anchors wall-clock playback to a media time and the NanoClock reading taken now.
			// prepareNextFrame then takes media time as start_time + (now - anchor) * play_speed:
			// with a base of 2 s, 0.5 s elapsed and speed 2.0, that is 3 s.
			m_playtime_basetime_current = start_time;
			m_playtime_basetime_output = NanoClock.Now;
			m_svTotalOffsetTimeDiff = 0;
			m_last_nomalize_nanosec = 0;
		}


		///************************
		///     シーク制御
		///************************/
		long seekTime;						///< シーク時の時間
		SeekMode seekMode;					///< シークのモード

		/// <summary>
		/// シーク時の時間を取得
		/// </summary>
		long seekedTime
		{
			set
			{
				seekTime = value;

			}

			get
			{
				return seekTime;
			}
		}

		// 再生プレビュー
		private bool isAlreadySeeked;			// シーク要求が出ているかどうか
		private bool is_state_change_requested;	// 再生・ポーズの切り替え要求が出ているかどうか
		private bool is_pause_requested;		// 切り替え要求がポーズかどうか
		/// <summary>
		/// True exactly when Pause was given a non-null layer; Start and Pause() clear both it and
		/// ignorePauseLayer.
		/// </summary>
		private bool is_ignore_pause_layer;
		private GraphLayer ignorePauseLayer = null;	// ポーズ中に有効にしたくないレイヤがあるとき指定する

		/// <summary>
		/// プレビュー再生を開始する
		/// </summary>
		/// <param name="logo">ロゴを表示するかどうか</param>
		/// <param name="play_speed">再生速度</param>
		public void Start(bool logo, double play_speed)
		{
			bool need_seek = false;
			lock (lockPrivateState)
			{
				//** 再生速度を変更しているか。
				if (this.play_speed != play_speed )
				{
					this.play_speed = play_speed;
					// A speed change queues a seek to the current Time, which re-anchors the play
					// clock when it is applied, unless a seek is already pending.
					need_seek = (false == this.isAlreadySeeked);
				}

				// Clearing first means Start while playing cancels a pause that was requested but
				// not yet applied; an already playing graph only gets its speed updated.
				is_state_change_requested = false;

				if (State != PlayState.PLAY_FORWARD)
				{
					is_ignore_pause_layer = false;
					ignorePauseLayer = null;

					checkPlaySoundSpeedFactor();


					Debug.Assert(this.play_speed > 0);

					// From PAUSE, playing is only requested: prepareNextFrame switches State on
					// its next call and reseeks unless a seek is pending. From STOP, State changes
					// at once and the rendering thread is created if none is held.
					if (PlayState.PAUSE == State)
					{
						is_state_change_requested = true;
						is_pause_requested = false;
					}
					else
					{
						enter();
						try
						{
							EngineThreadState.setState();

							is_at_play_preview = true;
							is_logo_play = logo;
							State = PlayState.PLAY_FORWARD;

							if (_RenderThreadInst == null)
							{
								DeletageStruct target_instance = new DeletageStruct();
								_RenderingThreadTargetInstance = target_instance;

								target_instance.Target = this;
								target_instance.Deleted = false;

								// The thread gets the DeletageStruct rather than the graph, so
								// Stop can flag it; preview runs at Highest priority, strict mode
								// at BelowNormal.
								var thread = new Thread(Graph._RenderingThreadDeleagte);
								_RenderThreadInst = thread;
								thread.Priority = ThreadPriority.Highest;
								_RenderThreadInst.Name = "RenderingThread";

								_RenderThreadInst.Start(target_instance);
							}
						}
						finally
						{
							exit();
						}
					}
				}
			}

			// The seek takes seekClass, which prepareNextFrame takes before lockPrivateState, so it
			// is made after leaving lockPrivateState.
			if (need_seek)
			{
				this.SeekWithTime(this.Time);
			}
		}

		public void Start(bool logo)
		{
			Start(logo, PlaySpeedNormal);
		}

		public void Start(double play_speed)
		{
			Start(false, play_speed);
		}

		public void Start()
		{
			Start(false, PlaySpeedNormal);
		}

		/// <summary>
		/// プレビュー再生を停止する
		/// </summary>
		public void Stop()
		{
			// step records how far Stop got; any exception, including one thrown by the
			// onStopRendering handler, is rethrown as a CriticalError naming that step.
			int step = 0;

			try
			{
				// デリゲートの起動する前に必ずセット
				DeletageStruct target_instance = _RenderingThreadTargetInstance;
				if(target_instance != null)
				{
					// No join takes place; the thread keeps its own reference to the flagged
					// object after these fields are cleared.
					target_instance.Deleted = true;
				}
				_RenderingThreadTargetInstance = null;
				_RenderThreadInst = null;


				try
				{
					step = 1;
					enter();
					step = 2;

					// onStopRendering fires and thread state is cleared only when leaving PLAY or
					// PAUSE; a second Stop repeats only the cleanup below.
					if (State != PlayState.STOP)
					{
						step = 3;
						var handler = onStopRendering;
						if (null != handler)
						{
							handler(this);		// レンダリングの停止通知
						}
						step = 4;
						EngineThreadState.clearAll();
					}

					step = 5;
					State = PlayState.STOP;

					step = 6;
					Engine.soundStop(this);

					step = 7;
					// All instance resources are released; the state is now None, so the next
					// ControlInstanceResource rebuilds them.
					ClearInstanceResource();

					step = 8;
					is_at_play_preview = false;
					isStrictMode = false;
					is_logo_play = false;

					step = 9;
					CycleTarget cycle_target = _CycleTarget;
					if (cycle_target != null)
					{
						cycle_target.Dispose();
						_CycleTarget = null;
					}

					step = 10;
					var layerList = privateLayerList;
					if (layerList != null)
					{
						foreach (var layer in layerList)
						{
							Debug.Assert( layer != null );

							if (layer != null && layer.layersAudioBuffer != null)
							{
								layer.layersAudioBuffer = null;
							}
						}
					}

					step = 11;
				}
				finally
				{
					exit();
				}
			}
			catch (Exception ex)
			{
				throw new CriticalError("failed to Stop() step=" + step, ex);
			}
		}


		/// <summary>
		/// 再生を一時停止する
		/// </summary>
		/// <param name="ignore_layer">一時停止中に無効化したいレイヤがあるとき指定する</param>
		public void Pause( GraphLayer ignore_layer )
		{
			lock (lockPrivateState)
			{
				if (State == PlayState.PAUSE)
				{
					// すでにポーズ状態なら何もしない & ポーズ要望も出してはいけない
					return;
				}
				else
				{
					// 再生状態に無かったら、一時的に再生させる
					// 音データの関係上、ポーズからでも一時的に再生させて描画データを作らないといけないので
					// ポーズ挙動じゃなく、再生挙動起動させる
					if (State != PlayState.PLAY_FORWARD)
					{
						// Start takes lockPrivateState again on this thread; C# locks are
						// reentrant, so the lock nests instead of blocking.
						Start(is_logo_play, this.play_speed);
					}

					// Audio is reset at once, but State becomes PAUSE only when prepareNextFrame
					// next handles the request.
					Engine.soundReset(this);

					// 次のフレームの処理でポーズに切り替える
					is_state_change_requested = true;
					is_pause_requested = true;

					if (ignore_layer != null)
					{
						is_ignore_pause_layer = true;
					}
					else
					{
						is_ignore_pause_layer = false;
					}
					// drawInNomalMode reads this and draws that layer fully opaque.
					this.ignorePauseLayer = ignore_layer;
				}
			}
		}

		public void Pause()
		{
			lock (lockPrivateState)
			{
				// Pausing an already paused graph does nothing; otherwise this matches
				// Pause(null).
				if (State == PlayState.PAUSE)
				{
				}
				else
				{
					if (State != PlayState.PLAY_FORWARD)
					{
						Start(is_logo_play, this.play_speed);
					}

					Engine.soundReset(this);

					// 次のフレームの処理でポーズに切り替える
					is_state_change_requested = true;
					is_pause_requested = true;

					is_ignore_pause_layer = false;
					ignorePauseLayer = null;
				}
			}
		}

		/// <summary>
		/// 厳密モードで再生を始める
		/// </summary>
		/// <param name="start_time">再生開始の時刻</param>
		/// <param name="end_time">再生終わりの時刻</param>
		public void StartStrictMode(long start_time, long end_time, int result_width, int result_height, long result_one_frame_time, double result_speed, bool ignore_aspect_ratio,  bool logo)
		{
			// Stop clears _RenderThreadInst, so a new strict-mode thread is always created below.
			Stop(); // リソース消して大丈夫

			EngineThreadState.setState();
				
			try
			{
				enter();

				_StrictMode_StartTime = start_time;
				_StrictMode_EndTime = end_time;

				strictMode_ResultWidth = result_width;
				strictMode_ResultHeight = result_height;

				// 出力フレームレート。
				if (result_one_frame_time != 0)
				{
					strictModeOneFrameTime = result_one_frame_time;
				}
				else
				{
					strictModeOneFrameTime = OneFrameTime;
				}


				// prepareNextFrame computes Time as start + index * frame time instead of adding
				// to the previous Time, so rounding does not build up across frames.
				strictModeFrameIndex = 0;
				ignoreAspectRatio = ignore_aspect_ratio;

				is_at_play_preview = true;
				isStrictMode = true;
				is_logo_play = logo;

				play_speed = result_speed;

				checkPlaySoundSpeedFactor();

				State = PlayState.PLAY_FORWARD;



				// Only queues the seek; prepareNextFrame applies it on its first call.
				SeekWithTime(_StrictMode_StartTime);

				if (_RenderThreadInst == null)
				{
					DeletageStruct target_instance = new DeletageStruct();
					_RenderingThreadTargetInstance = target_instance;
					target_instance.Target = this;
					target_instance.Deleted = false;
					var thread = new Thread(Graph._RenderingThreadDeleagte);
					_RenderThreadInst = thread;
					thread.Priority = ThreadPriority.BelowNormal;
					_RenderThreadInst.Name = "RenderingThreadStrictMode";

					_RenderThreadInst.Start(target_instance);
				}
			}
			finally
			{
				exit();
			}
		}

		/// <summary>
		/// 厳密モードの出力が終了しているかどうかを取得。
		/// </summary>

		public bool isStrictModeFinished()
		{
			// prepareNextFrame clears isStrictMode once Time passes the end, and Stop clears it
			// too, so a stopped graph also reports finished.
			return (false == isStrictMode);
		}

		/// <summary>
		///                  ループバック感知
		/// </summary>
		public bool catchLoopBack()
		{
			// Read and clear: each loop is reported at most once.
			bool retval = _LoopBackFlag;

			_LoopBackFlag = false;

			return retval;
		}

		/// <summary>
		/// 次のフレームの再生時刻と描画スケジュールを決める
		/// </summary>
		/// <param name="force_seek">現在時刻で強制的にシークするかどうか</param>
		/// <returns>厳密モードの出力が終わったら false</returns>
		bool prepareNextFrame(bool force_seek)
		{
			// seekClass is held for the whole step, so a seek queued from another thread lands
			// either before this frame is prepared or after it.
			lock (seekClass)
			{
				// 再生・ポーズの切り替え要求を反映する
				lock (lockPrivateState)
				{
					if (is_state_change_requested)
					{
						if (is_pause_requested)
						{
							if (State == PlayState.PLAY_FORWARD)
							{
								State = PlayState.PAUSE;
								Engine.soundReset(this);
							}
						}
						else if (State == PlayState.PAUSE)
						{
							State = PlayState.PLAY_FORWARD;
							if (false == isAlreadySeeked)
							{
								// Resuming from pause reseeks to the current frame, which
								// re-anchors the play clock, unless a seek is already pending.
								SeekWithFrame(Frame);
							}
						}
						is_state_change_requested = false;
					}
				}

				bool speed_changed = checkPlaySoundSpeedFactor();

				// With force_seek a pending seek wins over Time. Outside strict mode, Time is
				// queued again as a seek, which the block below applies on this same call.
				if (force_seek)
				{
					if (isAlreadySeeked)
					{
						Time = seekTime;
					}
					if (false == isStrictMode)
					{
						SeekWithTime(Time);
					}
				}
				else
				{
					if (speed_changed && false == isAlreadySeeked)
					{
						SeekWithFrame(Frame);
					}

					if (false == isAlreadySeeked)
					{
						// After a seek, the next frame keeps Time and is flagged isStartTrigger.
						// The frame after that re-anchors the play clock at Time and only then
						// advances, so time spent on the seek frame is not counted.
						if (isJustAfterPlay)
						{
							isJustAfterPlay = false;
							setPlayBaseTime(Time);
						}
						if (currentSchedule.isSeeked)
						{
							isJustAfterPlay = true;
						}

						if (isStrictMode)
						{
							if (State == PlayState.PLAY_FORWARD)
							{
								// Only frames made while playing forward advance the index. Frame
								// time 40 ms, start 10 s and index 3 give 10.12 s; at speed 2.0,
								// 10.24 s.
								++strictModeFrameIndex;
								Time = strictModeOneFrameTime * strictModeFrameIndex + _StrictMode_StartTime;
								if (play_speed != PlaySpeedNormal)
								{
									Time = (long)(strictModeOneFrameTime * strictModeFrameIndex * play_speed) + _StrictMode_StartTime;
								}
							}

							// 出力終了
							if (Time > _StrictMode_EndTime)
							{
								// The first Time past the end is not rendered: Time returns to the
								// start, strict mode ends and false signals completion.
								Time = _StrictMode_StartTime;
								isStrictMode = false;
								return false;
							}
						}
						else if (State == PlayState.PLAY_FORWARD)
						{
							if (false == isJustAfterPlay)
							{
								if (play_speed == PlaySpeedNormal)
								{
									// Assigning Frame sets Time to OneFrameTime times the frame
									// number, so Time lands on a frame boundary.
									Frame = Time2Frame(NanoClock.Now - m_playtime_basetime_output + m_playtime_basetime_current);
								}
								else
								{
									Frame = Time2Frame((long)((NanoClock.Now - m_playtime_basetime_output) * play_speed) + m_playtime_basetime_current);
								}
							}

							bool reached_end = true;
							long loop_frame = 0;
							long end_frame = 0;
							// OutPoint counts only when playback started at or before it;
							// otherwise play runs on to EndTime. Example with In 2 s and Out 8 s:
							// started at 3 s, reaching 8 s goes back to 2 s; started at 9 s, it
							// runs to EndTime and goes back to StartTime.
							if (Time >= OutPoint && OutPoint >= m_playtime_basetime_current)
							{
								loop_frame = Time2Frame(InPoint);
								end_frame = Time2Frame(OutPoint);
							}
							else if (Time > EndTime)
							{
								loop_frame = Time2Frame(StartTime);
								end_frame = Time2Frame(EndTime);
							}
							else
							{
								reached_end = false;
							}

							if (reached_end)
							{
								if (isLoopPlayMode)
								{
									SeekWithFrame(loop_frame);
									_LoopBackFlag = true;
								}
								else
								{
									// Without looping, the graph seeks to the end frame and sets
									// PAUSE directly, under the lock that Start and Pause take.
									lock (lockPrivateState)
									{
										SeekWithFrame(end_frame);
										State = PlayState.PAUSE;
									}
								}

								// Fires in both the loop case and the pause case, while seekClass
								// is still held.
								var handler = onReachedPlayEndTime;
								if (null != handler)
								{
									handler(this);
								}
							}
						}
					}
				}

				foreach (var layer in privateLayerList)
				{
					layer.onTimeStep();
				}

				// レイヤの開始位置が変わっていたらシークし直す
				if (false == isSimpleGraph && false == isAlreadySeeked)
				{
					var layers = getPlayingLayers(Time, false);
					for (int i = 0; i < layers.Count; ++i)
					{
						// Timeline only: one playing layer whose start point moved is enough to
						// reseek to the current time.
						if (layers[i].forceSeek)
						{
							SeekWithTime(Time);
							Debug.Print("seek : layer startpoint changed");
							break;
						}
					}
				}

				// Applying a pending seek resets audio, sets Time to the sought frame, re-anchors
				// the clock there and restarts the sync counters and stop-detection flags.
				if (isAlreadySeeked)
				{
					Engine.soundReset(this);
					Frame = Time2Frame(seekTime);
					setPlayBaseTime(Time);
					m_audioSyncTime = 0;
					m_audioSyncSamples = 0;
					m_videoSyncTime = 0;
					m_videoSyncFrames = 0;
					is_Stopping = false;
					is_sent_reset_to_being_stopping = false;
					is_sound_started = false;
				}

				currentSchedule = new DrawSchedule();
				// STOP is not expected here; it only fails the assertion.
				switch (State)
				{
					case PlayState.PLAY_FORWARD:
						currentSchedule.state = PlayState.PLAY_FORWARD;
						break;
					case PlayState.PAUSE:
						currentSchedule.state = PlayState.PAUSE;
						break;
					default:
						Debug.Assert(false);
						break;
				}
				currentSchedule.isSeeked = isAlreadySeeked;
				if (isAlreadySeeked)
				{
					currentSchedule.seekMode = seekMode;
				}
				currentSchedule.isStartTrigger = isJustAfterPlay;
				// srcSpeed is 1.0 after checkPlaySoundSpeedFactor, so renderTime is Time.
				if (srcSpeed == 1.0)
				{
					currentSchedule.renderTime = Time;
				}
				else
				{
					currentSchedule.renderTime = (long)(srcSpeed * Time);
				}
				currentSchedule.isRootElement = true;
				currentSchedule.isParentPlayTime = true;
				currentSchedule.isStrictMode = isStrictMode;
				// Clearing the flag inside seekClass means a seek queued from another thread
				// cannot fall between reading the flag and clearing it.
				isAlreadySeeked = false;
				return true;
			}
		}

		//******************
		//      制御メソッド
		//******************

		/// <summary>
		/// フレーム送り
		/// </summary>
		/// <param name="frame">移動させたいフレーム</param>
		public void FrameStep(long frame)
		{
			long now_time = this.Time;
			// Steps from the current frame, not from a pending seek: Time 1.0 s at 40 ms per frame
			// with frame -1 gives frame 24.
			long frame_middle = (0 != OneFrameTime) ? now_time / OneFrameTime : 0;
			long now_frame = frame_middle + frame;

			// Simple graphs clamp to the start and end frames, both inclusive; SeekWithFrame
			// instead stops one frame before the end.
			if(true == isSimpleGraph)
			{
				long start_frame = (0 != OneFrameTime) ? StartTime / OneFrameTime : 0;
				if (start_frame > now_frame)
				{
					now_frame = start_frame;
				}
				long end_frame = (0 != OneFrameTime) ? EndTime / OneFrameTime : 0;
				if (end_frame < now_frame)
				{
					now_frame = end_frame;
				}
			}

			// Only queues the seek, under seekClass like SeekWithFrame; prepareNextFrame applies it.
			Monitor.Enter(seekClass);
			isAlreadySeeked = true;
			seekTime = this.OneFrameTime * now_frame;
			Monitor.Exit(seekClass);
		}
		/// <summary>
		/// フレーム cursor位置
		/// </summary>
		/// <param name="frame">cursor位置</param>
		public void SeekWithFrame(long frame)
		{
			SeekWithFrame( frame, SeekMode.FLUSH);
		}
		public void SeekWithFrame(long frame, SeekMode mode)
		{
			long now_frame = frame;

			if (true == isSimpleGraph)
			{
				long end_frame = (0 != OneFrameTime) ? EndTime / OneFrameTime : 0;
				// In a simple graph a target at or past the end frame becomes the frame before it:
				// EndTime 10 s at 40 ms gives end frame 250, so a target of 250 or more seeks to
				// 249. Anything below the start frame is then raised to it.
				if (end_frame <= frame)
				{
					now_frame = end_frame - 1;		// 指定したフレームの直ぐ後じゃなく、直前にする                        
				}
				long start_frame = (0 != OneFrameTime) ? StartTime / OneFrameTime : 0;
				if (start_frame > now_frame)
				{
					now_frame = start_frame;
				}
			}

			// The three request fields are written together under seekClass, so prepareNextFrame
			// never mixes the time of one request with the mode of another.
			Monitor.Enter(seekClass);
			
			isAlreadySeeked = true;
			// Frame-aligned: frame * OneFrameTime, and 0 when OneFrameTime is 0.
			seekTime = this.OneFrameTime * now_frame;
			seekMode = mode;
			
			Monitor.Exit(seekClass);
		}
		/// <summary>
		/// 時間 cursor位置
		/// </summary>
		/// <param name="time">cursor位置</param>
		public void SeekWithTime(long time)
		{
			long frame = 0;

			if( 0 != this.OneFrameTime ) {
				// Integer division truncates toward zero: 1.03 s at 40 ms gives frame 25 (1.00 s),
				// and -50 ms gives frame -1.
				frame = time / this.OneFrameTime;
			}else{
				frame = 0;
			}

			SeekWithFrame(frame, SeekMode.FLUSH);
		}
		/// <summary>
		/// 時間 cursor位置
		/// </summary>
		/// <param name="time">cursor位置</param>
		public void SeekWithTime(long time, SeekMode mode)
		{
			long frame = 0;

			if (0 != this.OneFrameTime)
			{
				frame = time / this.OneFrameTime;
			}
			else
			{
				frame = 0;
			}

			SeekWithFrame(frame, mode);
		}
		/// <summary>
		/// ratio p スライダー移動。数値は 0.0 ～ 1.0 の範囲であること。
		/// </summary>
		/// <param name="ratio">スライダー移動割合 ( 0.0 ～ 1.0 )</param>
		public void SeekWithRatio( double ratio)
		{
			// ratio scales Duration, which is divided by srcSpeed when that is positive and not 1,
			// and StartTime is added. StartTime 2 s, Duration 10 s and ratio 0.25 give 4.5 s, then
			// snapped to a frame. The ratio itself is not clamped.
			long now_frame = (long)(this.Duration * ratio);
			long time = this.StartTime + now_frame;

			SeekWithTime( time );
		}		

		/// <summary>
		/// ratio p スライダー移動。数値は 0.0 ～ 1.0 の範囲であること。
		/// </summary>
		/// <param name="ratio">スライダー移動割合 ( 0.0 ～ 1.0 )</param>
		public void SeekWithRatio(double ratio, SeekMode mode)
		{
			long now_frame = (long)(this.Duration * ratio);
			long time = this.StartTime + now_frame;

			SeekWithTime(time, mode);
		}

		/// <summary>
		/// シークが要求されているかどうか
		/// </summary>
		public bool IsAlreadySeeked
		{
			get
			{
				return isAlreadySeeked;
			}
		}


		/// <summary>
		/// uiボリューム
		/// </summary>
		double privateUiVolume;
		public double uiVolume
		{
			get
			{
				return privateUiVolume;
			}
			set
			{
				privateUiVolume = value;
			}
		}
		/// <summary>
		/// ボリュームを指定する。
		/// </summary>
		/// <param name="volume">ボリューム値</param>
		public void volumeControl(double volume)
        {
			// Clamps into [MinVolume, MaxVolume] (2.5 becomes 2.0) and writes the value into the
			// Volume param, since renderAudio reloads uiVolume from that param for simple graphs.
			if (volume > Graph.MaxVolume)
			{
				volume = Graph.MaxVolume;
			}
			else if (volume < Graph.MinVolume)
			{
				volume = Graph.MinVolume;
			}

			uiVolume = volume;

			foreach ( var para in this.ParamList )
			{
				if (para.Name.CompareTo(Graph.ParamVolumeName) == 0)
				{
					var param = (ParamDouble)para;
					param.ValueNotAnimated = uiVolume;
				}
			}
        }

		/// <summary>
		/// 再生時刻を設定する
		/// </summary>
		long privateTime;			///< 再生基準時刻
		public long Time
		{
			get
			{
				return privateTime;
			}
			set
			{
				privateTime = value;
			}
		}

		/// <summary>
		/// フレームで再生時刻を設定する
		/// </summary>
		public long Frame
		{
			// Reading truncates Time to a frame number and writing sets Time to frame *
			// OneFrameTime; with OneFrameTime 0, reads give 0 and writes set Time to 0.
			get
			{
				long ptime = this.Time;
				if (0 != OneFrameTime)
				{
					return ptime / OneFrameTime;
				}
				return 0;
			}
			set
			{
				Time = OneFrameTime * value;
			}
		}

		/// <summary>
		/// 期間を算出
		/// </summary>
		/// <returns>期間</returns>
        public override long Duration
        {
            get
			{
                // Stored duration divided by srcSpeed when srcSpeed is positive and not 1: 10 s at
                // 2.0 reports 5 s.
                if (srcSpeed != 1.0 && srcSpeed > 0.0)
                {
                    return (long)(privateDuration / srcSpeed);
                }
                else
                {
                    return privateDuration;
                }
			}
			set
			{
				// Stores the raw value and derives the frame count from the current OneFrameTime,
				// so OneFrameTime must be set first.
				privateDuration = value;
                
                if( 0 != OneFrameTime ) {
                    privateFrameCount = value / OneFrameTime;
                }else{
                    privateFrameCount = 0;
                }
			}
		}

		/// <summary>
		/// フレーム数を算出
		/// </summary>
		/// <returns>フレーム数</returns>
		public override long FrameCount
		{
			get
			{
				return privateFrameCount;
			}
			set
			{
				privateFrameCount = value;
				// Writing the count resets the stored duration to count * OneFrameTime.
				privateDuration = OneFrameTime * value;
			}
		}
		/// <summary>
		/// フレームレートを算出する
		/// </summary>
		/// <returns>フレームレート</returns>
        public override double FrameRate
		{
			get
			{
				return privateFrameRate;
			}
			set
			{
				privateFrameRate = value;

				if (value != 0)
				{
					// Frame rate and frame time are kept as reciprocals in nanoseconds: 25 fps
					// gives 40,000,000 ns. The cast truncates, so 30000/1001 gives 33,366,666 ns,
					// while FrameRate keeps the exact rate that was set.
					privateOneFrameTime = (long)(( 1.0 /  value ) * 1000000000.0 );
				}
				else
				{
					privateOneFrameTime = 0;
				}			
			}
		}

		/// <summary>
		/// 1フレームの時間[nanosecond]
		/// </summary>
		public override long OneFrameTime
		{
			get
			{
				return privateOneFrameTime;
			}
			set
			{
				privateOneFrameTime = value;
                if( 0 != value ) {
                    // Setting the frame time recomputes the rate from it; neither this setter nor
                    // FrameRate's changes the stored frame count.
                    privateFrameRate = 1000000000.0 / value;
                }else{
                    privateFrameRate = 0.0;
                }
			}
		}
        
        AudioSetting _AudioSetting;
		/// <summary>
		/// 音声設定
		/// </summary>
		public AudioSetting audioSetting
		{
			get
			{
				return _AudioSetting;
			}
			set
			{
				_AudioSetting = value;
			}
		}

		/// <summary>
		/// 状態
		/// </summary>
		public PlayState State
		{
			get
			{
				return privateState;
			}
			set
			{
				// Entering PLAY_FORWARD from any other state raises isJustAfterPlay, so the next
				// prepareNextFrame re-anchors the play clock at Time before advancing.
				if ((value == PlayState.PLAY_FORWARD) && (privateState != PlayState.PLAY_FORWARD))
				{
					isJustAfterPlay = true;
				}
				privateState = value;
			}
		}

		/// <summary>
		/// 表示用の状態（切り替え要求中なら要求先の状態）
		/// </summary>
		public PlayState viewState
		{
			get
			{
				// While a play or pause request is pending, the requested state is reported, so a
				// display shows it before prepareNextFrame applies it.
				Monitor.Enter(lockPrivateState);
				PlayState v;
				if (is_state_change_requested)
				{
					if (is_pause_requested)
					{
						v = PlayState.PAUSE;
					}
					else 
					{
						v = PlayState.PLAY_FORWARD;
					}
				}
				else
				{
					v = State;
				}
				Monitor.Exit(lockPrivateState);

				return v;
			}
		}

		/// <summary>
		/// 表示用の再生時刻
		/// </summary>
		/// <returns>時間</returns>
        public long viewTime
		{
			get
			{
				if(true == this.IsAlreadySeeked)
				{
					return seekTime;
				}
				else
				{
					return this.Time;
				}

			}
		}

		/// <summary>
		/// 簡易グラフかどうか
		/// </summary>
		public bool isSimpleGraph
		{
			get
			{
				return privateIsSimpleGraph;
			}
			set
			{
				privateIsSimpleGraph = value;
			}
		}

		/// <summary>
		/// ファイル１つを入力にもつ簡易グラフを作成する
		/// </summary>
		public static Graph createSimpleFileSourceGraph(string uri, string proxy_uri, bool is_enable_gpu_decode)
		{
			// Throws NotSupportedFileException when the engine gives no source for the file; at
			// that point no graph has been created.
			FileSourceElement fileSource = Engine.CreateFileSourceElement(uri, 0);
			if (fileSource == null)
			{
				throw new NotSupportedFileException("not support file");
			}
			fileSource.proxyFileUri = proxy_uri;

			Graph graph = Engine.CreateGraph();
			// isSimpleGraph is set before AddInput, so AddInput marks the layer as belonging to a
			// simple graph and clears isInitMedia instead of fitting the layer transform.
			graph.isSimpleGraph = true;
			graph.AddInput(fileSource);
			graph.Info.Name = SimpleGraphTextTitle;
			graph.ParamList.Add(new ParamLine(15.0));

			string group = MessageTable.get("textSourceSettingGroup");

			// アスペクト比
			var aspectItems = toComboItems<AspectRatioSettingItem>(g_aspectRatioSettingList);
			// Each combo starts at its list's first key, the default entry. Aspect and Rotation
			// call aspectSettingChanged when their dropdown closes, FrameRate calls
			// frameRateSettingChanged, and Deinterlace gets no handler here.
			var aspectCombo = new ParamComboBox(MessageTable.get("textAspectRatio"), "Aspect", aspectItems.Keys[0], aspectItems, group);
			aspectCombo.onDropDownClosed += graph.aspectSettingChanged;
			graph.ParamList.Add(aspectCombo);

			// インターレース解除
			var deinterlaceItems = toComboItems<DeinterlaceSettingItem>(g_deinterlaceSettingList);
			var deinterlaceCombo = new ParamComboBox(MessageTable.get("textDeinterlace"), "Deinterlace", deinterlaceItems.Keys[0], deinterlaceItems, group);
			graph.ParamList.Add(deinterlaceCombo);

			// 回転
			var rotationItems = toComboItems<SingleClipRotateSettingItem>(g_singleClipRotateSettingList);
			var rotationCombo = new ParamComboBox(MessageTable.get("textSingleClipRotation"), "Rotation", rotationItems.Keys[0], rotationItems, group);
			graph.ParamList.Add(rotationCombo);
			rotationCombo.onDropDownClosed += graph.aspectSettingChanged;

			// フレームレート
			var frameRateItems = toComboItems<AllFrameRateSettingItem>(g_frameRateSettingList);
			var frameRateCombo = new ParamComboBox(MessageTable.get("textFrameRate"), "FrameRate", frameRateItems.Keys[0], frameRateItems, group);
			graph.ParamList.Add(frameRateCombo);
			frameRateCombo.onDropDownClosed += graph.frameRateSettingChanged;

			// ボリューム（volumeControl と renderAudio が名前で探す）
			graph.ParamList.Add(new ParamDouble(ParamVolumeName, ParamVolumeName, MaxVolume, MinVolume, DefaultVolume, group));

			// 静止画なら Exif の向き情報から回転を決める
			if (!fileSource.isMovieSource && !fileSource.isTextSource)
			{
				try
				{
					using (var bitmap = new System.Drawing.Bitmap(uri))
					{
						var orientation = bitmap.GetPropertyItem(274);
						if (orientation != null)
						{
							// Orientation values 3, 6 and 8 select the 180, 90 and 270 clockwise
							// keys; any other value leaves the rotation at 0.
							switch (orientation.Value[0])
							{
								case 3:
									rotationCombo.ValueNotAnimated = "c0-180-cw";
									break;
								case 6:
									rotationCombo.ValueNotAnimated = "b0-90-cw";
									break;
								case 8:
									rotationCombo.ValueNotAnimated = "d0-270-cw";
									break;
							}
						}
					}
				}
				catch (ArgumentException ex)
				{
					// System.Drawing raises ArgumentException when the property is absent or the
					// image cannot be loaded; the graph is still returned, with the default
					// rotation.
					Debug.Print(ex.ToString());
				}
			}

			return graph;
		}

		/// <summary>
		/// タイムライン用のグラフを作成する
		/// </summary>
		public static Graph createTimelineGraph()
		{
			Graph graph = Engine.CreateGraph();
			graph.Info.Name = TimelineGraphTextTitle;
			return graph;
		}


		// コントローラのドロップダウンリスト設定用。
		public static List<AspectRatioSettingItem> GetTypicalAscectRatios()
		{
			// Returns the shared static list itself, so a change made through it affects every
			// graph.
			return g_aspectRatioSettingList;
		}
	}
}
