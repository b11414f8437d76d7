/*
 * Callback that carries a diagram id and a shift measured in pixels, given as a double.
 */
using System;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{    
    public delegate void CurveMoveEvent(Guid diagram_id, double delta_pixel);
}
