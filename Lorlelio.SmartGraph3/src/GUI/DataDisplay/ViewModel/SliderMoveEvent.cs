/*
 * Callback that carries the sender and the DateTime at the slider position.
 */
using System;

namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public delegate void SliderMoveEvent(object sender, DateTime date_time);
}
