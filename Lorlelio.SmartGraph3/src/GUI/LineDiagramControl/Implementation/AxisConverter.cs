using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// Maps a model range linearly onto a view length: view = model * Factor + Offset.
	/// </summary>
	public class AxisConverter : IAxisConverter
	{
		public void CalculateFactorsAndOffset(double min, double max, double view_size)
		{
			// An empty range is widened by one unit, so a single value still maps into the view.
			if (max <= min)
			{
				min -= 0.5;
				max += 0.5;
			}
			Factor = view_size / (max - min);
			Offset = -min * Factor;
		}

		public double Offset { get; private set; }

		public double Factor { get; private set; }
	}
}
