/*
 * Declares the delegate types behind the engine's events: graph and capture graph notifications
 * carry only their sender, capture source notifications carry what the device reported, and a
 * combo box change carries the parameter that changed.
 */
namespace melvimex
{
	// Graph
	public delegate void GraphStartRenderingHandler(Graph sender);
	public delegate void GraphStopRenderingHandler(Graph sender);
	public delegate void GraphRenderedHandler(Graph sender);
	public delegate void GraphNotSupportedFileHandler(Graph sender);
	public delegate void GraphErrorHandler(Graph sender);
	public delegate void GraphReachedPlayEndTimeHandler(Graph sender);

	// CaptureGraph
	public delegate void CaptureGraphStartRenderingHandler(CaptureGraph sender);
	public delegate void CaptureGraphStopRenderingHandler(CaptureGraph sender);
	public delegate void CaptureGraphRenderedHandler(CaptureGraph sender);
	public delegate void CaptureGraphErrorHandler(CaptureGraph sender);

	// キャプチャソース
	public delegate void CaptureSourceOnAnalyzed(bool has_video, bool has_audio);
	public delegate void CaptureSourceOnRenderedVideoData();
	public delegate void CaptureSourceOnRenderedAudioData();
	/// <summary>
	/// raise_OnResolutionChangedEvt sets Width and Height before invoking this, so handlers see the
	/// new size on the element too.
	/// </summary>
	public delegate void CaptureSourceOnResolutionChanged(int width, int height);

	// パラメータ
	public delegate void ComboBoxChangedEventHandler(ParamComboBox sender);
}
