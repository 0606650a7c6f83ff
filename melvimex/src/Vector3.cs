using System;

namespace melvimex
{
	/// <summary>
	/// 3次元ベクトル
	/// </summary>
	public class Vector3 : IDisposable
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x_, float y_, float z_)
		{
			x = x_;
			y = y_;
			z = z_;
		}

		// Nothing native is held, so there is nothing to release.
		public void Dispose()
		{
		}
	}
}
