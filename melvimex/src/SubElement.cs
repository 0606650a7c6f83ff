/*
 * Element subclass whose resource and draw hooks do nothing and report not ready, and whose
 * deepCopy returns null. It persists only its parameter list, under an XML element named by
 * GetMyName. loadParamListAndSet reads that element back and merges the stored parameters into an
 * existing instance's list rather than replacing it.
 */
using System.Xml;

namespace melvimex
{
  //! プラグインサブエレメントクラス
  public abstract class SubElement : Element
  {
    public static string MyName = null;

    public abstract string GetMyName();

    public override void ControlInstanceResource( DrawSchedule schd , AudioSetting setting )
    { }

    public override void ClearInstanceResource()
    { }

    public override void OnCreateInstanceResource( DrawSchedule schd , AudioSetting setting )
    { }

    public override void OnClearInstanceResource()
    { }

    public override bool isResourceReady( DrawSchedule schd )
    { return false; }

    public override bool isReadyToDraw( DrawSchedule schd )
    { return false; }

    public override object deepCopy()
    {
      return null;
    }

    //! ローカルリストをパラメータとして保存。
    public override void save(ProjectWriter writer)
    {
      // MyName is static, so all SubElement subclasses share it, and each save overwrites it with
      // the saving instance's name.
      MyName = GetMyName();
      writer.beginNode(MyName);
      writeParamList(writer);
      writer.endNode();
    }

    //! 保存したローカルリストをメモリにロード。
    public static SubElement loadParamListAndSet(XmlReader reader , SubElement me , string my_name)
    {
      if (reader.Name != my_name || reader.NodeType != XmlNodeType.Element)
      {
        // Invalid State.
        System.Diagnostics.Debug.Assert(false);
      }

      // Record a depth of me
      int depth = reader.Depth;

      if (!reader.IsEmptyElement && reader.Read() /* maybe entityName or entity*/  )
      {
        do
        {
          // ローカルリストが見つかったら、リソースリストから作られたローカルリストにパラメータを上書きする
          if( reader.NodeType == XmlNodeType.Element )
          {
            // Only a ParamList that is a direct child is applied, and setParameter merges it into
            // the parameters me already has, so loaded entries with no match are dropped. The loop
            // stops once the reader is back at this element's depth, on its end tag.
            if (reader.Name == "ParamList" && reader.Depth == depth + 1)
            {
              me.setParameter(Element.loadParameterList(reader));
            }
          }
          else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ParamList" && reader.Depth == depth)
          {
            break;
          }
        }
        while (reader.Depth > depth && reader.Read());
      }
      return me;
    }
  }
}
