using System.Collections.Generic;
using System.Collections;

namespace melvimex
{
	/// <summary>
	/// LayerSortクラス
	/// ソートのチェッカー
	/// </summary>
	public class LayerSort : IComparer< GraphLayer>
	{
		#region function
		/// <summary>
		/// ソートのチェックを行う
		/// </summary>
		/// <param name="a">プライオリティを検査する対象１のGraphLayer</param>
		/// <param name="b">プライオリティを検査する対象２のGraphLayer</param>
		virtual public int Compare( GraphLayer a, GraphLayer b)
		{
			// Orders ascending by Priority; equal priorities return 0, so List.Sort may reorder
			// them arbitrarily.
			if( a.Priority < b.Priority)
			{
				return( -1);
			}
			else if( a.Priority > b.Priority)
			{
				return( 1);
			}

			return( 0);
		}
		#endregion
	}
}
