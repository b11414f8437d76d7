/*
 * Defines the handler signature for time-selection changes, which receives the sender and a routed
 * event-args object.
 */
using System.Windows;

namespace Lorlelio.SmartGraph3.Dialogs.Controls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
