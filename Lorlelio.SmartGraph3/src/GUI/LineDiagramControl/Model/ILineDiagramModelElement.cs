/*
 * Gives each line-diagram model element an object identifier, which matches the object keys of the
 * axis dictionaries.
 */
namespace Lorlelio.SmartGraph3.GUI.LineDiagramControl.Model
{
    public interface ILineDiagramModelElement
    {
        object Identifier { get; }
    }
}
