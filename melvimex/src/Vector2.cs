using System;

namespace melvimex
{
	//! 2次元ベクトル
	public class Vector2 : IDeepCopyable, IDisposable
	{
		/// <summary>
		/// Floats are values, so the copy constructor gives an independent vector.
		/// </summary>
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public Vector2(Vector2 src)
		{
			x = src.x;
			y = src.y;
		}

		public object deepCopy()
		{
			return new Vector2(this);
		}

		public void Dispose()
		{
		}
	}
}
