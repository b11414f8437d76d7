/*
 * Callback that names a diagram and carries a flag telling whether a y-axis was added.
 */
using System;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public delegate void NumYAxisChangedEvent(Guid diagram_id, bool axis_added);
}
