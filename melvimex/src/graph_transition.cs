/*
 * Computes time-dependent fade levels and the layer relations used for transitions. getFadeVolume
 * and getFadeOpacity map a time to a piecewise-linear level: a ramp from the in-point value to the
 * set value, a hold, then a ramp to the out-point value, clamped to range. calcManualTransition
 * and calcTransitionIntensity give 0 to 1 intensities at layer edges. findNeighborLayers,
 * isConnectedLayer and getOverlapDuration find layers that touch or overlap on the timeline, and
 * getPlayingLayers lists the layers playing at a time in reversed LayerSort order.
 */
using System;
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>
	/// 透明度・トランジション処理
	/// </summary>
	public sealed partial class Graph : MixElement
	{
		/// <summary>
		/// 自動でトランジションするかどうか
		/// </summary>
		public bool isAutoTransitionMode;

		/// <summary>
		/// 手動トランジションの強度を算出する
		/// </summary>
		void calcManualTransition(long time, out TransitionKind kind, out double intensity)
		{
			intensity = 1.0;
			// Fade-in: In 0, end 2 s and time 0.5 s give 0.25. Fade-out: start 8 s, Out 10 s and
			// time 9.5 s give 0.25. The inequality tests keep each divisor from being zero.
			if (m_transitionTime != InPoint && time <= m_transitionTime)
			{
				// フェードイン中
				intensity = (time - InPoint) / (double)(m_transitionTime - InPoint);
			}
			else if (OutPoint != m_transitionFadeOutStartTime && m_transitionFadeOutStartTime < time)
			{
				// フェードアウト中
				intensity = (OutPoint - time) / (double)(OutPoint - m_transitionFadeOutStartTime);
			}

			// A time before InPoint gives a negative value, which is clamped to 0.
			if (intensity < MinTransitionIntensity)
			{
				intensity = MinTransitionIntensity;
			}
			else if (MaxTransitionIntensity < intensity)
			{
				intensity = MaxTransitionIntensity;
			}
			kind = TransitionKind.Fade;
		}

		/// <summary>
		/// フェードを考慮したボリューム値を取得する
		/// </summary>
		double getFadeVolume(long now)
		{
			double volume;
			// In 0, fade-in end 2 s, in-point volume 0 and uiVolume 1 give 0.25 at 0.5 s; measured
			// from InPoint, the ramp reaches uiVolume exactly at the fade-in end.
			if (now < m_sndFadeIn_endTime)
			{
				double slope = (uiVolume - m_soundInPointVolume) / (m_sndFadeIn_endTime - InPoint);
				volume = (now - InPoint) * slope + m_soundInPointVolume;
			}
			else if (now <= m_sndFadeOut_startTime)
			{
				volume = uiVolume;
			}
			else if (now <= OutPoint)
			{
				// uiVolume 1, out-point volume 0, start 8 s and OutPoint 10 s give 0.5 at 9 s;
				// after OutPoint the out-point volume holds.
				volume = uiVolume + (m_soundOutPointVolume - uiVolume) / (OutPoint - m_sndFadeOut_startTime) * (now - m_sndFadeOut_startTime);
			}
			else
			{
				volume = m_soundOutPointVolume;
			}

			if (volume < MinVolume)
			{
				volume = MinVolume;
			}
			else if (MaxVolume < volume)
			{
				volume = MaxVolume;
			}
			return volume;
		}

		/// <summary>
		/// フェードを考慮した不透明度を取得する
		/// </summary>
		double getFadeOpacity(long now)
		{
			double opacity;
			// Same shape as getFadeVolume on the transition fields: in-point opacity 0, manual
			// opacity 1, In 0 and end 1 s give 0.25 at 0.25 s.
			if (now < m_transitionTime)
			{
				double slope = (m_manualTransitionOpacity - m_transitionInPointOpacity) / (m_transitionTime - InPoint);
				opacity = (now - InPoint) * slope + m_transitionInPointOpacity;
			}
			else if (now <= m_transitionFadeOutStartTime)
			{
				opacity = m_manualTransitionOpacity;
			}
			else if (now <= OutPoint)
			{
				opacity = (m_transitionOutPointOpacity - m_manualTransitionOpacity) / (OutPoint - m_transitionFadeOutStartTime) * (now - m_transitionFadeOutStartTime) + m_manualTransitionOpacity;
			}
			else
			{
				opacity = m_transitionOutPointOpacity;
			}

			if (opacity < MinOpacity)
			{
				opacity = MinOpacity;
			}
			else if (MaxOpacity < opacity)
			{
				opacity = MaxOpacity;
			}
			return opacity;
		}

		/// <summary>
		/// ２つのレイヤの被っている長さを求める
		/// </summary>
		void getOverlapDuration(GraphLayer layer, GraphLayer other, out long overlap_duration)
		{
			if (other == null)
			{
				overlap_duration = 0;
			}
			else
			{
				long start = layer.StartPoint;
				long end = layer.source.ActualDuration + layer.StartPoint;
				long other_start = other.StartPoint;
				long other_end = other.source.ActualDuration + other.StartPoint;

				// Only partial overlaps count: a tail overlap (this layer starts before the other
				// and ends inside it) or a head overlap (it starts inside and ends after).
				// Containment either way or merely touching edges gives 0. A layer from 0 to 5 s
				// against one from 4 to 9 s gives 1 s.
				if (start < other_start && end > other_start && end < other_end)
				{
					// 後ろ側で被ってる
					overlap_duration = end - other_start;
				}
				else if (start < other_end && end > other_end && start > other_start)
				{
					// 前側で被ってる
					overlap_duration = other_end - start;
				}
				else
				{
					overlap_duration = 0;
				}
			}
		}

		/// <summary>
		/// トランジションの強度を算出する
		/// </summary>
		/// <param name="time">レイヤ内の時刻</param>
		/// <param name="duration">レイヤの長さ</param>
		/// <param name="is_fade_out">フェードアウト側かどうか</param>
		/// <param name="is_cut">フェードせずに切り替えるかどうか</param>
		double calcTransitionIntensity(long time, long duration, bool is_fade_out, bool is_cut)
		{
			double intensity;
			// fade_time is the constant or the duration if that is shorter, and a duration of 0 or
			// less returns 1.0. With duration 10, so fade_time 10: fade-out at time 5 gives 1 -
			// (10 - 10 + 5) / 10 = 0.5, and fade-in at time 5 gives 5 / 10 = 0.5. With is_cut, the
			// window holds 1.0 instead of ramping.
			long fade_time = 667000000;
			if (duration < 667000000)
			{
				fade_time = duration;
				if (duration <= 0)
				{
					return 1.0;
				}
			}

			if (is_fade_out)
			{
				if (time > duration - fade_time)
				{
					if (duration <= time)
					{
						intensity = 0.0;
					}
					else if (is_cut)
					{
						intensity = 1.0;
					}
					else
					{
						intensity = 1.0 - (double)(fade_time - duration + time) / fade_time;
					}
				}
				else if (time < duration)
				{
					intensity = 1.0;
				}
				else
				{
					intensity = 0.0;
				}
			}
			else if (time < fade_time)
			{
				if (is_cut)
				{
					intensity = 1.0;
				}
				else
				{
					intensity = (double)time / fade_time;
				}
			}
			else if (time > 0)
			{
				intensity = 1.0;
			}
			else
			{
				intensity = 0.0;
			}
			return intensity;
		}

		/// <summary>
		/// 隣り合うレイヤを探す
		/// </summary>
		void findNeighborLayers(GraphLayer layer, out GraphLayer prev_layer, out GraphLayer next_layer)
		{
			prev_layer = null;
			next_layer = null;
			// A neighbour is another visual layer whose Priority differs by less than 75 and whose
			// end (prev) or start (next) lies within one frame, either side, of this layer's start
			// or end. At 40 ms per frame, a layer ending 30 ms before or after this one starts
			// counts as prev. The scan stops once both are found; otherwise the last match in list
			// order wins.
			if (layer != null && layer.source.hasVisual)
			{
				long start = layer.StartPoint;
				long end = layer.source.ActualDuration + layer.StartPoint;
				foreach (var other in privateLayerList)
				{
					if (null == other.source)
					{
						continue;
					}
					long other_start = other.StartPoint;
					long other_end = other.source.ActualDuration + other.StartPoint;
					if (other.source.hasVisual && other != layer)
					{
						double priority_diff = layer.Priority - other.Priority;
						if (priority_diff < 0.0)
						{
							priority_diff = -priority_diff;
						}
						if (priority_diff < 75.0)
						{
							long start_diff = start - other_end;
							long start_gap = (start_diff < 0) ? other_end - start : start_diff;
							if (start_gap <= OneFrameTime)
							{
								prev_layer = other;
								if (next_layer != null)
								{
									break;
								}
							}

							long end_diff = end - other_start;
							long end_gap = (end_diff < 0) ? other_start - end : end_diff;
							if (end_gap <= OneFrameTime)
							{
								next_layer = other;
								if (prev_layer != null)
								{
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// 隣り合うレイヤがあるかどうか
		/// </summary>
		void hasNeighborLayers(GraphLayer layer, out bool has_prev, out bool has_next)
		{
			GraphLayer prev_layer = null;
			GraphLayer next_layer = null;
			has_prev = false;
			has_next = false;
			findNeighborLayers(layer, out prev_layer, out next_layer);
			if (prev_layer != null)
			{
				has_prev = true;
			}
			if (next_layer != null)
			{
				has_next = true;
			}
		}

		/// <summary>
		/// 指定した時刻に再生されるレイヤを優先度順に取得する
		/// </summary>
		List<GraphLayer> getPlayingLayers(long time, bool visual_only)
		{
			var layers = new List<GraphLayer>();
			var schd = new DrawSchedule();
			schd.state = PlayState.PLAY_FORWARD;
			schd.renderTime = time;
			schd.isParentPlayTime = true;

			// visual_only also leaves out text sources. The schedule is a minimal PLAY_FORWARD one
			// with isParentPlayTime true, so the result depends on the time alone and not on the
			// current play state.
			if (visual_only)
			{
				foreach (var layer in privateLayerList)
				{
					if (null != layer.source && layer.source.isPlayTime(layer.graphToLayer(schd)) && layer.source.hasVisual && !layer.source.isTextSource)
					{
						layers.Add(layer);
					}
				}
			}
			else
			{
				foreach (var layer in privateLayerList)
				{
					if (null != layer.source && layer.source.isPlayTime(layer.graphToLayer(schd)))
					{
						layers.Add(layer);
					}
				}
			}

			layers.Sort(new LayerSort());
			layers.Reverse();
			return layers;
		}

		/// <summary>
		/// 時刻が区間 [開始, 開始 + 長さ] のどこにあるか
		/// </summary>
		/// <returns>0 : 開始以前, 1 : 区間内, 2 : 区間後</returns>
		unsafe int getTimeRangePosition(long time, long* range)
		{
			// range must point to at least two longs, the start and the length; the start itself
			// counts as before (0) and start + length as inside (1). With start 10 and length 5:
			// 10 gives 0, 15 gives 1 and 16 gives 2.
			long start = range[0];
			if (time <= start)
			{
				return 0;
			}
			if (time <= range[1] + start)
			{
				return 1;
			}
			return 2;
		}

		/// <summary>
		/// レイヤが後ろ方向に隣り合って繋がっているかどうか
		/// </summary>
		bool isConnectedLayer(GraphLayer from_layer, GraphLayer to_layer)
		{
			GraphLayer prev_layer = null;
			GraphLayer next_layer = null;
			if (from_layer != null && to_layer != null && from_layer.source.hasVisual && to_layer.source.hasVisual && from_layer != to_layer)
			{
				// Follows next-neighbour links from from_layer one layer at a time, returning true
				// when to_layer is met and false when a layer has no next neighbour.
				GraphLayer current = from_layer;
				do
				{
					findNeighborLayers(current, out prev_layer, out next_layer);
					if (next_layer == to_layer)
					{
						return true;
					}
					current = next_layer;
				} while (next_layer != null);
				return false;
			}
			return false;
		}

		/// <summary>
		/// 前回の時刻からループバックしたかどうか
		/// </summary>
		bool isLoopedBack(long now, long end_time)
		{
			bool looped = false;
			// A loop-back is assumed when time moved back further than what was left to the end
			// at the last check.
			if (m_lastCheckedTime - now > end_time - m_lastCheckedTime)
			{
				// End 10 s, last check 9 s, now 1 s: 8 s back is more than the 1 s that was left,
				// so a loop-back is reported.
				looped = true;
			}
			m_lastCheckedTime = now;
			return looped;
		}

		/// <summary>
		/// 縦横が入れ替わる回転かどうか
		/// </summary>
		static bool isRotatedSideways(SingleClipRotateSettingItem.SingleClipRotate rotate)
		{
			if (SingleClipRotateSettingItem.SingleClipRotate.ROTATE_90 != rotate && SingleClipRotateSettingItem.SingleClipRotate.ROTATE_270 != rotate)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// レイヤのグラフが再生不可かどうか
		/// </summary>
		static bool isPlayDisabled(GraphLayer layer)
		{
			// Only a child Graph can be play-disabled; this reads privateCanPlay, the field behind
			// canPlay.
			if (layer != null && layer.source != null)
			{
				Graph graph = layer.source as Graph;
				if (graph != null)
				{
					return !graph.privateCanPlay;
				}
				return false;
			}
			return false;
		}
	}
}
