/*
 * Carries the scheduling state for one draw pass: play state, seek flag and mode, start trigger,
 * render time, root and parent-play-time flags, strict mode and time to in point. Element's
 * resource and readiness methods take it as their argument, and onPreDraw receives the next one.
 * Each property only reads or writes its backing field, with no checks.
 */
namespace melvimex
{
  //! 実際の描画をスケジューリングするクラス
  public class DrawSchedule : IDeepCopyable
  {
    private PlayState _state;
    public PlayState state
    {
      set { this._state = value; }
      get { return this._state; }
    }
    private bool _isSeeked;
    public bool isSeeked
    {
      set { this._isSeeked = value; }
      get { return this._isSeeked; }
    }
    private SeekMode _seekMode;
    public SeekMode seekMode
    {
      set { this._seekMode = value; }
      get { return this._seekMode; }
    }
    private bool _isStartTrigger;
    public bool isStartTrigger
    {
      set { this._isStartTrigger = value; }
      get { return this._isStartTrigger; }
    }
    private long _renderTime;
    public long renderTime
    {
      set { this._renderTime = value; }
      get { return this._renderTime; }
    }
    private bool _isRootElement;
    public bool isRootElement
    {
      set { this._isRootElement = value; }
      get { return this._isRootElement; }
    }
    private bool _isParentPlayTime;
    public bool isParentPlayTime
    {
      set { this._isParentPlayTime = value; }
      get { return this._isParentPlayTime; }
    }

    private bool _isStrictMode;
    public bool isStrictMode
    {
      set { this._isStrictMode = value; }
      get { return this._isStrictMode; }
    }


    private long _timeToInPoint;
    public long timeToInPoint
    {
      set { this._timeToInPoint = value; }
      get { return this._timeToInPoint; }
    }
    /// <summary>
    /// Assigns all nine backing fields to a fresh instance, so a later property assignment on
    /// either object leaves the other unchanged. A field added to the class must also be added
    /// here, or copies will not carry it.
    /// </summary>
    public virtual object deepCopy()
    {
      DrawSchedule ret = new DrawSchedule();
      ret._state = this._state;
      ret._isSeeked = this._isSeeked;
      ret._seekMode = this._seekMode;
      ret._isStartTrigger = this._isStartTrigger;
      ret._renderTime = this._renderTime;
      ret._isRootElement = this._isRootElement;
      ret._isParentPlayTime = this._isParentPlayTime;
      ret._isStrictMode = this._isStrictMode;
      ret._timeToInPoint = this._timeToInPoint;
      return ret;
    }
  }
}
