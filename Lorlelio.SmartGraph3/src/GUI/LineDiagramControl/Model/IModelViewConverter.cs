/*
 * Converts points between model and view coordinates. Factors and offsets are first computed from
 * the drawing-area size and the model's min and max corners, and one axis converter is held for
 * each axis.
 */
using System.Windows;
using Lorlelio.SmartGraph3.GUI.LineDiagramControl.Implementation;



namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public interface IModelViewConverter
    {
        void CalculateFactorsAndOffset(Point drawing_area_dimensions, Point model_min_dimensions, Point model_max_dimensions);

        Point Model2View(CurvePoint model_point);

        CurvePoint View2Model(Point view_point);

        CurvePoint View2Model(CurvePoint view_point);

        IAxisConverter XAxisConverter { get; set; }
        IAxisConverter YAxisConverter { get; set; }



    }
}
