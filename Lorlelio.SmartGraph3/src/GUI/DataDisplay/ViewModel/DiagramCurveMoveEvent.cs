/*
 * Like CurveMoveEvent, it carries a diagram id and a pixel delta, plus a flag for synchronised
 * diagrams.
 */
using System;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{    
    public delegate void DiagramCurveMoveEvent(bool diagrams_synchronized, Guid diagram_id, double delta_pixel);
}
