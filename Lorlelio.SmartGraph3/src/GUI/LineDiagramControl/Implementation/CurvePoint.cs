namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// A point of a curve. In model coordinates X is the time in ticks and Y the measured value;
	/// Y is NaN for an invalid value, where the curve has a gap.
	/// </summary>
	public class CurvePoint
	{
		public CurvePoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }

		public double Y { get; set; }

		public bool IsValid { get { return !double.IsNaN(Y) && !double.IsNaN(X); } }
	}
}
