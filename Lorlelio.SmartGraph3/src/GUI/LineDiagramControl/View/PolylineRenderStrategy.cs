using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
	/// <summary>
	/// Draws a point list of the model (the curve or one of its alarm limits) as lines between
	/// neighbouring valid points; an invalid point leaves a gap.
	/// </summary>
	public class PolylineRenderStrategy : ICurveRenderStrategy
	{
		private readonly Func<ILineDiagramCurveModel, List<CurvePoint>> m_points;

		public PolylineRenderStrategy(Func<ILineDiagramCurveModel, List<CurvePoint>> points)
		{
			m_points = points;
		}

		public void Render(ILineDiagramCurveModel line_diagram_curve_model, ILineDiagramCurveView line_diagram_curve_view)
		{
			List<CurvePoint> points = m_points(line_diagram_curve_model);
			for (int index = 1; index < points.Count; index++)
			{
				if (points[index - 1].IsValid && points[index].IsValid)
				{
					line_diagram_curve_view.DrawLine(line_diagram_curve_view.Converter.Model2View(points[index - 1]),
					                                 line_diagram_curve_view.Converter.Model2View(points[index]));
				}
			}
		}
	}
}
