/*
 * Checks Matrix44.SetTransform2D against hand-traced points, and RenderUtility.isPixelAligned
 * against translation, sub-pixel and scale cases. apply multiplies the row vector (x, y, 0, 1) by
 * the matrix, using the first, second and fourth rows only.
 */
using Xunit;

namespace melvimex.Tests
{
	public class MatrixTests
	{
		static void apply(Matrix44 m, float x, float y, out float rx, out float ry)
		{
			// Row-vector convention: x scales the first row and y the second, and M41 and M42
			// carry the translation.
			rx = x * m.M11 + y * m.M21 + m.M41;
			ry = x * m.M12 + y * m.M22 + m.M42;
		}

		[Fact]
		public void LayerTransformPutsTheAnchorOnTheTranslateAndScalesAndTurnsAroundIt()
		{
			// As SourceElement.getLayerTransform builds it: anchor (100, 50), scale 2, 90 degrees,
			// translate (400, 300) given relative to the anchor.
			var m = new Matrix44();
			m.SetTransform2D(new Vector2(100, 50), new Vector2(2, 2), 90, new Vector2(400 - 100, 300 - 50));

			float x, y;
			apply(m, 100, 50, out x, out y);
			Assert.Equal(400, x, 3);
			Assert.Equal(300, y, 3);

			// 10 pixels right of the anchor becomes 20 pixels below it.
			apply(m, 110, 50, out x, out y);
			Assert.Equal(400, x, 3);
			Assert.Equal(320, y, 3);
		}

		[Fact]
		public void OnlyUnscaledUnturnedWholePixelTransformsArePixelAligned()
		{
			var m = new Matrix44();
			m.SetTransform2D(new Vector2(320, 240), new Vector2(1, 1), 0, new Vector2(12, -7));
			// Unit scale, no turn and a whole-pixel translation are aligned; a half-pixel move or
			// a 1.5 scale are not.
			Assert.True(RenderUtility.isPixelAligned(null, m));

			m.SetTransform2D(new Vector2(320, 240), new Vector2(1, 1), 0, new Vector2(12.5f, -7));
			Assert.False(RenderUtility.isPixelAligned(null, m));

			m.SetTransform2D(new Vector2(320, 240), new Vector2(1.5f, 1.5f), 0, new Vector2(12, -7));
			Assert.False(RenderUtility.isPixelAligned(null, m));
		}
	}
}
