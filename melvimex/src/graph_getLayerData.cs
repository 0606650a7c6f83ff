/*
 * Finds a layer either by source or by position. The source lookup scans privateLayerList in order
 * and returns the first layer whose source is == the argument, or null if none; a null argument
 * matches a layer that has no source. The position lookup checks its bounds only through debug
 * assertions.
 */
using System;
using System.Diagnostics;

namespace melvimex
{
	// グラフ
	public sealed partial class Graph : MixElement
	{
        /// <summary>
        /// ソースに対応するレイヤを取得する。
        /// </summary>
        /// <param name="input_source"></param>
        /// <returns>見つからなければ null</returns>
        public GraphLayer GetInputLayer(SourceElement input_source)
		{
            foreach ( var layer in privateLayerList  )
			{
				if(layer.source == input_source)
				{
					return layer;
				}
			}

			return null;
		}

		/// <summary>
		/// 指定位置のレイヤを取得する
		/// </summary>
        public GraphLayer GetInputLayer(int index)
		{
			Debug.Assert(null != privateLayerList);

			Debug.Assert(index < privateLayerList.Count);

			Debug.Assert(null != privateLayerList[ index ]);
        
			return privateLayerList[index];
		}
	}
}
