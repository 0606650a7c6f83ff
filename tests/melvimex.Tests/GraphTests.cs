/*
 * Checks how a GraphLayer holds a start-point change until the next time step, requests a seek for
 * that one step only, derives a layer schedule from the graph's without changing the graph's, and
 * carries a pending start point into a copy. Each layer is built around a plain object as its
 * owner.
 */
using Xunit;

namespace melvimex.Tests
{
	// Graph itself holds WPF colours (ParamDouble), so only GraphLayer runs here.
	public class GraphTests
	{
		[Fact]
		public void MovedStartPointWaitsForTheTimeStepAndAsksForOneSeek()
		{
			var layer = new GraphLayer(new object());
			layer.setStartPointImidiate(1000);

			// Assigning StartPoint only stores a pending value; the getter keeps returning 1000
			// until onTimeStep applies it.
			layer.StartPoint = 5000;
			Assert.Equal(1000, layer.StartPoint);

			layer.onTimeStep();
			Assert.Equal(5000, layer.StartPoint);
			Assert.True(layer.forceSeek);

			// forceSeek lasts a single step: a second step with nothing pending clears it again.
			layer.onTimeStep();
			Assert.False(layer.forceSeek);
		}

		[Fact]
		public void StartPointSetToItsOwnValueDoesNotSeek()
		{
			var layer = new GraphLayer(new object());
			layer.setStartPointImidiate(1000);

			layer.StartPoint = 1000;
			layer.onTimeStep();

			Assert.False(layer.forceSeek);
		}

		[Fact]
		public void SimpleGraphLayerKeepsTheTimeAndIsNeverTheRoot()
		{
			var layer = new GraphLayer(new object());
			layer.isInSimpleGraph = true;
			var schd = new DrawSchedule { renderTime = 3000, isRootElement = true, isParentPlayTime = true, isSeeked = true };

			var layer_schd = layer.graphToLayer(schd);

			Assert.Equal(3000, layer_schd.renderTime);
			Assert.False(layer_schd.isRootElement);
			Assert.True(layer_schd.isSeeked);
			// The graph's schedule is left as it was, so a second call gives the same.
			Assert.True(schd.isRootElement);
		}

		[Fact]
		public void CopyTakesAPendingStartPointAsApplied()
		{
			var layer = new GraphLayer(new object());
			layer.setStartPointImidiate(1000);
			layer.StartPoint = 5000;

			// The copy holds 5000 as already applied, so its first step sees no change and asks
			// for no seek.
			var copy = (GraphLayer)layer.deepCopy();

			Assert.Equal(5000, copy.StartPoint);
			copy.onTimeStep();
			Assert.False(copy.forceSeek);
		}
	}
}
