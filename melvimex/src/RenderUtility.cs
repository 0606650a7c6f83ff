using System;

namespace melvimex
{
	/// <summary>
	/// 描画の補助
	/// </summary>
	public static class RenderUtility
	{
		const float Epsilon = 0.001f;

		/// <summary>
		/// レイヤの行列が画素に揃っているかどうか: scale 1, no rotation and a whole-pixel
		/// translation, so every texel lands on one pixel and point sampling gives the same picture.
		/// </summary>
		public static bool isPixelAligned(GraphLayer layer, Matrix44 matrix)
		{
			return isNear(matrix.M11, 1) && isNear(matrix.M22, 1)
				&& isNear(matrix.M12, 0) && isNear(matrix.M21, 0)
				&& isNear(matrix.M41, (float)Math.Round(matrix.M41))
				&& isNear(matrix.M42, (float)Math.Round(matrix.M42));
		}

		static bool isNear(float a, float b)
		{
			return Math.Abs(a - b) < Epsilon;
		}
	}
}
