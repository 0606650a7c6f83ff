using System;

namespace melvimex
{
	/// <summary>
	/// 4x4 変換行列
	/// Row-vector convention as in Direct3D: a point p becomes p * M, and the translation sits in
	/// the fourth row (M41, M42, M43). Angles are in degrees.
	/// </summary>
	public class Matrix44 : IDisposable
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		/// <summary>
		/// 単位行列で作る
		/// </summary>
		public Matrix44()
		{
			SetIdentity();
		}

		void SetIdentity()
		{
			M11 = 1; M12 = 0; M13 = 0; M14 = 0;
			M21 = 0; M22 = 1; M23 = 0; M24 = 0;
			M31 = 0; M32 = 0; M33 = 1; M34 = 0;
			M41 = 0; M42 = 0; M43 = 0; M44 = 1;
		}

		/// <summary>
		/// 2D 変換: center を中心に拡大縮小と回転をしてから translate だけ移動する。
		/// p' = ((p - center) * scale) * R(angle) + center + translate, so the center point lands
		/// at center + translate.
		/// </summary>
		public void SetTransform2D(Vector2 center, Vector2 scale, float angle, Vector2 translate)
		{
			double rad = angle * Math.PI / 180.0;
			float cos = (float)Math.Cos(rad);
			float sin = (float)Math.Sin(rad);

			SetIdentity();
			M11 = scale.x * cos;
			M12 = scale.x * sin;
			M21 = -scale.y * sin;
			M22 = scale.y * cos;
			M41 = -center.x * M11 - center.y * M21 + center.x + translate.x;
			M42 = -center.x * M12 - center.y * M22 + center.y + translate.y;
		}

		/// <summary>
		/// 3D 変換: 拡大縮小、X・Y・Z 軸の順に回転、移動 (S * Rx * Ry * Rz * T)
		/// </summary>
		public void SetTransform3D(Vector3 scale, Vector3 rotation, Vector3 position)
		{
			double ax = rotation.x * Math.PI / 180.0;
			double ay = rotation.y * Math.PI / 180.0;
			double az = rotation.z * Math.PI / 180.0;
			float cx = (float)Math.Cos(ax), sx = (float)Math.Sin(ax);
			float cy = (float)Math.Cos(ay), sy = (float)Math.Sin(ay);
			float cz = (float)Math.Cos(az), sz = (float)Math.Sin(az);

			// Rx * Ry
			float[,] rxy = {
				{ cy,           0,   -sy      },
				{ sx * sy,      cx,  sx * cy  },
				{ cx * sy,      -sx, cx * cy  },
			};
			// (Rx * Ry) * Rz
			float[,] r = new float[3, 3];
			for (int i = 0; i < 3; i++)
			{
				r[i, 0] = rxy[i, 0] * cz - rxy[i, 1] * sz;
				r[i, 1] = rxy[i, 0] * sz + rxy[i, 1] * cz;
				r[i, 2] = rxy[i, 2];
			}

			SetIdentity();
			M11 = scale.x * r[0, 0]; M12 = scale.x * r[0, 1]; M13 = scale.x * r[0, 2];
			M21 = scale.y * r[1, 0]; M22 = scale.y * r[1, 1]; M23 = scale.y * r[1, 2];
			M31 = scale.z * r[2, 0]; M32 = scale.z * r[2, 1]; M33 = scale.z * r[2, 2];
			M41 = position.x;
			M42 = position.y;
			M43 = position.z;
		}

		// Nothing native is held, so there is nothing to release.
		public void Dispose()
		{
		}
	}
}
