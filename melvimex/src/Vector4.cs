namespace melvimex
{
	/// <summary>
	/// 4次元ベクトル (シェーダ定数の1レジスタ分)
	/// </summary>
	public struct Vector4
	{
		/// <summary>
		/// A struct, so assignment copies all four floats, unlike Vector2.
		/// </summary>
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x_, float y_, float z_, float w_)
		{
			x = x_;
			y = y_;
			z = z_;
			w = w_;
		}
	}
}
