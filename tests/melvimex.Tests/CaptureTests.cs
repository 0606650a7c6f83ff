/*
 * Checks CutList by merging a play span with a cut span, reading the resulting points, and
 * confirming that a deep copy keeps its own points after the original changes.
 */
using Xunit;

namespace melvimex.Tests
{
	public class CaptureTests
	{
		[Fact]
		public void CutsMergeIntoAlternatingPlaySpans()
		{
			CutList cuts = new CutList();
			cuts.insertCut(10, 50, true);
			cuts.insertCut(20, 30, false);
			// The asserts show that play spans include their start and exclude their end: 30,
			// where the cut ends, plays again, and 50, the outer end, does not.
			Assert.True(cuts.isPlayTime(15));
			Assert.False(cuts.isPlayTime(25));
			Assert.True(cuts.isPlayTime(30));
			Assert.False(cuts.isPlayTime(50));
			Assert.Equal(30, cuts.get_inPoint(1));
			Assert.Equal(20, cuts[0]);

			CutList copy = (CutList)cuts.deepCopy();
			// Inserting play 5..40 over the points leaves only 5 and 50; the earlier copy still
			// holds four.
			cuts.insertCut(5, 40, true);
			Assert.Equal(2, cuts.countPoint);
			Assert.Equal(5, cuts.firstIn);
			Assert.Equal(50, cuts.LastOut);
			cuts.removeCut(0);
			Assert.Equal(0, cuts.countPoint);
			Assert.Equal(4, copy.countPoint);
		}
	}
}
