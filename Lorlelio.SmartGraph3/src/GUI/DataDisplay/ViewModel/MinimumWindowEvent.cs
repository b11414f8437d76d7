/*
 * Callback that carries a sender and an is-minimum flag; OnMinimumWindow on the data-display and
 * page view models has the same shape.
 */
namespace Lorlelio.SmartGraph3.GUI.DataDisplay.ViewModel
{
    public delegate void MinimumWindowEvent(object sender, bool is_minimum);
}
