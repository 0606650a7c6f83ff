using System.Windows.Controls;
using System.Windows;

namespace melvimex
{
    //! プラグインクラス
  public abstract class PluginObject
  {
    /// <summary>
    /// Default plugins have no icon, resource or resource handling; subclasses override what they
    /// need.
    /// </summary>
    public virtual System.Windows.UIElement CreateIcon()
    { return null; }

    public virtual PluginResource CreatePluginResource()
    { return null; }

    public virtual void SetPluginResource( PluginResource plugin_resource )
    {}

    public PluginInfo Info;

    /// <summary>
    /// The factory that built this object; copies are built through it, so they get the same
    /// plugin resource.
    /// </summary>
    internal PluginObjectFactory Factory;
  }
}
