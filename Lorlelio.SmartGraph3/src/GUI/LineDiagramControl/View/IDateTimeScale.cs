/*
 * Describes a date-time scale that checks whether it fits a model range within a view size or fits
 * the model, computes its interval view models and carries a description.
 */
using System.Collections.Generic;
using System.Windows;

namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.View
{
    public interface IDateTimeScale
    {
        bool FitsInView(double model_min, double model_max, double view_size);

        List<DateTimeScaleIntervalViewModel> CalculateScale();

        bool FitsInModel();
        
        string Description { get; }

    }

}
