using System;

namespace melvimex
{
	/// <summary>
	/// グラフのレイヤ
	/// ソース１つを、グラフ内の開始位置と優先度と描画先つきで持つ
	/// </summary>
	public class GraphLayer : IDisposable
	{
		/// <summary>
		/// レイヤのソース（レイヤを破棄してもソースは破棄しない）
		/// </summary>
		public SourceElement source;

		/// <summary>
		/// 重ね順の優先度
		/// </summary>
		public double Priority;

		/// <summary>
		/// 簡易グラフのレイヤかどうか（簡易グラフではグラフの時刻がそのままソースの時刻）
		/// </summary>
		public bool isInSimpleGraph;

		/// <summary>
		/// シーク用のロック（グラフの seekClass）
		/// </summary>
		public object seekLockObject;

		/// <summary>
		/// 次のフレームに持ち越す音声
		/// </summary>
		public AudioPacket layersAudioBuffer;

		/// <summary>
		/// ソースの描画先
		/// </summary>
		public CycleTarget Target;

		Vertex alignedVertex;
		Vertex vertex;

		long startPoint;
		long nextStartPoint;
		bool isStartPointChanged;
		bool privateForceSeek;

		public GraphLayer(object seek_lock_object)
		{
			seekLockObject = seek_lock_object;
		}

		/// <summary>
		/// グラフ内の開始位置
		/// 設定した値は次のフレームの onTimeStep で反映される
		/// </summary>
		public long StartPoint
		{
			get
			{
				return startPoint;
			}
			set
			{
				lock (seekLockObject)
				{
					nextStartPoint = value;
					isStartPointChanged = true;
				}
			}
		}

		/// <summary>
		/// 開始位置をすぐに設定する
		/// </summary>
		public void setStartPointImidiate(long start_point)
		{
			lock (seekLockObject)
			{
				startPoint = start_point;
				nextStartPoint = start_point;
				isStartPointChanged = false;
			}
		}

		/// <summary>
		/// 直前の onTimeStep で開始位置が変わったかどうか
		/// </summary>
		public bool forceSeek
		{
			get
			{
				return privateForceSeek;
			}
		}

		/// <summary>
		/// フレームの区切りで呼ばれ、設定待ちの開始位置を反映する
		/// </summary>
		public void onTimeStep()
		{
			lock (seekLockObject)
			{
				privateForceSeek = false;
				if (isStartPointChanged)
				{
					// Only a real move asks for a seek.
					if (nextStartPoint != startPoint)
					{
						privateForceSeek = true;
					}
					startPoint = nextStartPoint;
					isStartPointChanged = false;
				}
			}
		}

		/// <summary>
		/// グラフの描画スケジュールからレイヤのソース用のスケジュールを作る
		/// The given schedule is left as it is, so calling this twice on one schedule gives the same
		/// result. Timeline layers move the time from the graph's time to the source's: the layer's
		/// StartPoint in the graph is the source's InPoint.
		/// </summary>
		public DrawSchedule graphToLayer(DrawSchedule schd)
		{
			var layer_schd = (DrawSchedule)schd.deepCopy();
			// The source is never the root, so only the graph sends audio resets and counts as
			// always playing.
			layer_schd.isRootElement = false;
			if (false == isInSimpleGraph)
			{
				layer_schd.timeToInPoint = schd.renderTime - StartPoint;
				layer_schd.renderTime = schd.renderTime - StartPoint + source.InPoint;
			}
			return layer_schd;
		}

		/// <summary>
		/// ソースの描画結果を描くための頂点
		/// </summary>
		/// <param name="pixel_aligned">画素に揃えて描くかどうか</param>
		public Vertex getVertex(bool pixel_aligned)
		{
			// The vertex covers the source in its own pixels; the target may be smaller
			// (resultWidth/resultHeight) and is stretched over it.
			if (pixel_aligned)
			{
				if (null == alignedVertex)
				{
					alignedVertex = Drawing.CreateRectVertex(1, source.Width, source.Height, true);
				}
				return alignedVertex;
			}
			if (null == vertex)
			{
				vertex = Drawing.CreateRectVertex(1, source.Width, source.Height, false);
			}
			return vertex;
		}

		/// <summary>
		/// ソースのリソースを制御し、ソースが描ける間は描画先を用意する
		/// </summary>
		public void ControlInstanceResource(DrawSchedule schd, AudioSetting setting)
		{
			if (null == source)
			{
				return;
			}

			source.ControlInstanceResource(graphToLayer(schd), setting);

			if (source.hasVisual && Element.ResourceState.None != source.InstanceResourceState)
			{
				if (null == Target)
				{
					Target = new CycleTarget(source.resultWidth, source.resultHeight);
				}
			}
			else
			{
				// The source has freed its resources, so the layer frees its target too.
				releaseDrawResource();
			}
		}

		/// <summary>
		/// ソースとレイヤのリソースを解放する
		/// </summary>
		public void ClearInstanceResource()
		{
			if (null != source)
			{
				source.ClearInstanceResource();
			}
			releaseDrawResource();
			layersAudioBuffer = null;
		}

		void releaseDrawResource()
		{
			if (null != Target)
			{
				Target.Dispose();
				Target = null;
			}
			if (null != alignedVertex)
			{
				alignedVertex.Dispose();
				alignedVertex = null;
			}
			if (null != vertex)
			{
				vertex.Dispose();
				vertex = null;
			}
		}

		/// <summary>
		/// ソースごと複製する（リソースは複製しない）
		/// </summary>
		public object deepCopy()
		{
			var v = new GraphLayer(seekLockObject);
			if (null != source)
			{
				v.source = (SourceElement)source.deepCopy();
			}
			v.Priority = Priority;
			v.isInSimpleGraph = isInSimpleGraph;
			lock (seekLockObject)
			{
				// A start point still waiting for onTimeStep is copied as already applied.
				v.startPoint = isStartPointChanged ? nextStartPoint : startPoint;
				v.nextStartPoint = v.startPoint;
			}
			return v;
		}

		/// <summary>
		/// レイヤのリソースを解放する（ソースは破棄しない）
		/// </summary>
		public void Dispose()
		{
			releaseDrawResource();
			layersAudioBuffer = null;
		}
	}
}
