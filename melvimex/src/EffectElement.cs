using System.Runtime.InteropServices;

namespace melvimex
{
	/// <summary>
	/// エフェクトエレメント
	/// An effect in a source's effect list. Its instance resources follow the source it is attached to
	/// (Element.SourceElement): they are built while the source has resources and freed with them.
	/// </summary>
	public abstract class EffectElement : Element
	{
		/// <summary>
		/// エフェクトの描画
		/// </summary>
		/// <param name="input">前段の出力</param>
		/// <param name="output">描画先</param>
		/// <param name="info">描画スケジュール</param>
		/// <returns>output に描いたら true</returns>
		[return: MarshalAs( UnmanagedType.U1)]
		public abstract bool OnDraw( Texture input, TargetTexture output, DrawSchedule info);

		/// <summary>
		/// Draws only once the instance resources are Created; false tells the caller nothing was
		/// drawn, so it keeps the previous result.
		/// </summary>
		[return: MarshalAs( UnmanagedType.U1)]
		public virtual bool Draw( Texture input, TargetTexture output, DrawSchedule info)
		{
			if( InstanceResourceState != ResourceState.Created)
			{
				return( false);
			}
			return( OnDraw( input, output, info));
		}

		/// <summary>
		/// Called on every frame by the source. The effect builds its resources (None -> Creating ->
		/// Created) once the source has started building its own, and frees them when the source has
		/// none, or when it is not attached to a source.
		/// </summary>
		public override void ControlInstanceResource( DrawSchedule schd, AudioSetting setting)
		{
			SourceElement source = this.SourceElement;
			if( source != null && source.InstanceResourceState != ResourceState.None)
			{
				if( InstanceResourceState == ResourceState.None)
				{
					InstanceResourceState = ResourceState.Creating;
					OnCreateInstanceResource( schd, setting);
					InstanceResourceState = ResourceState.Created;
				}
			}
			else
			{
				ClearInstanceResource();
			}
		}

		public override void ClearInstanceResource()
		{
			if( InstanceResourceState != ResourceState.None)
			{
				OnClearInstanceResource();
				InstanceResourceState = ResourceState.None;
			}
		}

		[return: MarshalAs( UnmanagedType.U1)]
		public override bool isResourceReady( DrawSchedule schd)
		{
			return( InstanceResourceState == ResourceState.Created);
		}

		[return: MarshalAs( UnmanagedType.U1)]
		public override bool isReadyToDraw( DrawSchedule schd)
		{
			return( isResourceReady( schd));
		}

		/// <summary>
		/// One child of the EffectList node. SourceElement.loadEffectList creates the effect again from
		/// the CharCode attribute and applies the ParamList and Optional children.
		/// </summary>
		public override void save( ProjectWriter writer)
		{
			writer.beginNode( "Effect");
			writer.writeAttribute( "CharCode", Info.CharCode);
			writeParamList( writer);
			writeOptionalData( writer);
			writer.endNode();
		}
	}
}
