/*
 * Base for plugin elements, each holding a parameter list, a resource state and abstract hooks
 * that create, control and clear per-instance resources for a DrawSchedule and AudioSetting.
 * Subclasses save themselves and can call writeParamList and writeOptionalData to emit ParamList
 * and Optional child nodes. The static loadParameterList and loadOptionalData read those nodes
 * back, and setParameter and setOptionalData apply the results to an existing element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace melvimex
{
  //! プラグインエレメントクラス
	public abstract class Element : PluginObject , IDeepCopyable , IDisposable
	{
    //! インスタンスリソースの状態
    public enum ResourceState
    {
      None,
      Creating,
      Created,
    }

    /// <summary>
    /// volatile, so a state written on one thread is read fresh on another without a lock.
    /// </summary>
    protected volatile ResourceState PrivateInstanceResourceState;

    public System.Collections.Generic.List<IParam> ParamList = new System.Collections.Generic.List<IParam>();

    /// <summary>
    /// The source this element works on; SourceElement.AddEffect sets it and RemoveEffect clears it.
    /// </summary>
    public SourceElement SourceElement { get; set; }

    public abstract void ControlInstanceResource( DrawSchedule schd , AudioSetting setting );
    public abstract void ClearInstanceResource();
    public abstract void OnCreateInstanceResource( DrawSchedule schd , AudioSetting setting );
    public abstract void OnClearInstanceResource();
    public abstract bool isResourceReady( DrawSchedule schd );
    public abstract bool isReadyToDraw( DrawSchedule schd );

    public abstract object deepCopy();

    public abstract void save( ProjectWriter writer );

    protected virtual void saveOptionalData( System.Collections.Generic.Dictionary<string, string> table )
    {}

    protected void writeOptionalData( ProjectWriter writer )
    {
      // Subclasses fill the table in saveOptionalData. Each entry becomes one attribute of a
      // single Optional node, and an empty table writes no node.
      System.Collections.Generic.Dictionary<string, string> table = new System.Collections.Generic.Dictionary<string, string>();
      saveOptionalData( table );
      if ( table.Count > 0 )
      {
        writer.beginNode( "Optional" );
        foreach ( string key in table.Keys )
        {
          writer.writeAttribute( key, table[key] );
        }
        writer.endNode();
      }
    }

    protected void writeParamList( ProjectWriter writer )
    {
      if ( this.ParamList.Count > 0 )
      {
        writer.beginNode( "ParamList" );
        foreach ( IParam param in this.ParamList )
        {
          param.save( writer );
        }
        writer.endNode();
      }
    }

    public virtual ResourceState InstanceResourceState
    {
      set { this.PrivateInstanceResourceState = value; }
      get { return this.PrivateInstanceResourceState; }
    }

    public virtual void onPreDraw( DrawSchedule next_schedule )
    {}

    public virtual System.Collections.Generic.List<IParam> paramDeepCopy()
    {
      // Copies through each parameter's own deepCopy in list order; an empty ParamList gives an
      // empty list.
      System.Collections.Generic.List<IParam> ret = new System.Collections.Generic.List<IParam>();
      for ( int i = 0 ; i < this.ParamList.Count ; i++ )
      { ret.Add( (IParam)this.ParamList[i].deepCopy() ); }
      return ret;
    }

    public virtual IParam findParam( string char_code )
    {
      // Returns the first parameter whose CharCode equals the argument, so with duplicate codes
      // the earlier one wins; returns null when none matches.
      foreach (IParam it in this.ParamList)
      {
        if (it.CharCode != char_code)
          continue;
        return it;
      }
      return null;
    }

	public static System.Collections.Generic.List<IParam> loadParameterList(XmlReader reader)
	{
		if (reader.Name != "ParamList" || reader.NodeType != XmlNodeType.Element)
		{
			// Invalid State.
			System.Diagnostics.Debug.Assert(false);
		}
		System.Collections.Generic.List<IParam> param_list = new System.Collections.Generic.List<IParam>();
		if (!reader.IsEmptyElement)
		{
			int depth = reader.Depth;
			if (reader.Read())
			{
				// Each child element is handed to ParameterListLoad, and unknown names come back
				// null and are skipped. The loop ends at the ParamList end tag, or once the reader
				// is back at the list's own depth. A self-closing ParamList yields an empty list.
				do
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						IParam new_param = ParameterListLoad.ParameterListLoad_Element(reader);
						if (null != new_param)
						{
							param_list.Add(new_param);
						}
					}
					else if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ParamList" && reader.Depth == depth)
					{
						break;
					}
				}
				while (reader.Depth > depth && reader.Read());
			}
		}
		return param_list;
	}

	public static System.Collections.Generic.Dictionary<string, string> loadOptionalData(XmlReader reader)
	{
		if (reader.Name != "Optional" || reader.NodeType != XmlNodeType.Element)
		{
			// Invalid State.
			System.Diagnostics.Debug.Assert(false);
		} 
		// Stays null when the Optional node has no attributes. Otherwise each attribute maps its
		// name to its value, and the reader is left on the last attribute.
		System.Collections.Generic.Dictionary<string, string> opt_param_list = null;
		if (reader.MoveToFirstAttribute())
		{
			opt_param_list = new System.Collections.Generic.Dictionary<string, string>();
			do
			{
				opt_param_list.Add(reader.Name, reader.Value);
			} while (reader.MoveToNextAttribute());
		}
		return opt_param_list;
	}

    //! パラメータセット関数
    /*!
    *  @brief		パラメータリストの要素名からParamListに格納されているパラメータを持つ全ての要素を検索する
    *  @param[in]	パラメータリストの要素名&値を持つ
    */    
    public virtual void setParameter( System.Collections.Generic.List<IParam> input_params )
    {
      if(input_params!=null)
      {
        for( int i = 0 ; i < this.ParamList.Count ; i++ )
        {
          IParam param = this.ParamList[i];
          foreach( IParam in_param in input_params )
          {
            // An input is applied when the runtime types agree and its Name or CharCode matches
            // this parameter, or its Name equals this CharCode. The type check keeps setValue's
            // cast valid. Unmatched inputs are ignored, and when several match one parameter the
            // last wins: inputs named Size and then with CharCode SZ both reach a parameter
            // Size/SZ, leaving the second's value.
            if( param.Name == in_param.Name ||  param.CharCode == in_param.CharCode || param.CharCode == in_param.Name)
            {
              if( param.GetType() == in_param.GetType() )
              {
                this.ParamList[i].setValue( in_param );
              }
            }
          }
        }
      }
    }

		public virtual void setOptionalData(System.Collections.Generic.Dictionary<string, string> table)
		{ 
		}

		#region IDisposable メンバ

		protected virtual void Dispose( bool disposing )
		{
		}

		public void Dispose()
		{
			Dispose(true);
			// GC.SuppressFinalize() は、クラスの主要となる部分を中心に、デストラクタを呼びだすののオーバーヘッドを減らすように、 
			// クラスの Dispose() メソッドに加えられます。
			GC.SuppressFinalize(this);
		}
		#endregion
  }
}
