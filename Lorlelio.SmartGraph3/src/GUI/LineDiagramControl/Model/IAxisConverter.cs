/*
 * Computes a factor and an offset from a value range and a view size; IModelViewConverter holds
 * one of these for each axis.
 */
namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public interface IAxisConverter
    {
        void CalculateFactorsAndOffset(double min, double max, double view_size);

        double Offset { get; }

        double Factor { get; }

    }
}
