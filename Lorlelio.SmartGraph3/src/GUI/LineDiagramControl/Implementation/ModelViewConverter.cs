using System.Windows;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation
{
	/// <summary>
	/// Converts between model points (time ticks, value) and view points of the drawing area; the
	/// view's y grows downwards, so values are mirrored at the area's height.
	/// </summary>
	public class ModelViewConverter : IModelViewConverter
	{
		private double m_view_height;

		public ModelViewConverter(IAxisConverter x_axis_converter, IAxisConverter y_axis_converter)
		{
			XAxisConverter = x_axis_converter;
			YAxisConverter = y_axis_converter;
		}

		public IAxisConverter XAxisConverter { get; set; }
		public IAxisConverter YAxisConverter { get; set; }

		public void CalculateFactorsAndOffset(Point drawing_area_dimensions, Point model_min_dimensions, Point model_max_dimensions)
		{
			m_view_height = drawing_area_dimensions.Y;
			XAxisConverter.CalculateFactorsAndOffset(model_min_dimensions.X, model_max_dimensions.X, drawing_area_dimensions.X);
			YAxisConverter.CalculateFactorsAndOffset(model_min_dimensions.Y, model_max_dimensions.Y, drawing_area_dimensions.Y);
		}

		/// <summary>
		/// Sets the drawing area height for y axis converters calculated elsewhere.
		/// </summary>
		public void SetViewHeight(double view_height)
		{
			m_view_height = view_height;
		}

		public Point Model2View(CurvePoint model_point)
		{
			return new Point(model_point.X * XAxisConverter.Factor + XAxisConverter.Offset,
			                 m_view_height - (model_point.Y * YAxisConverter.Factor + YAxisConverter.Offset));
		}

		public CurvePoint View2Model(Point view_point)
		{
			return View2Model(new CurvePoint(view_point.X, view_point.Y));
		}

		public CurvePoint View2Model(CurvePoint view_point)
		{
			return new CurvePoint((view_point.X - XAxisConverter.Offset) / XAxisConverter.Factor,
			                      (m_view_height - view_point.Y - YAxisConverter.Offset) / YAxisConverter.Factor);
		}
	}
}
