/*
 * Describes an update manager that publishes status through an event carrying two strings, two
 * flags and an int, and that has a settable manual-check flag.
 */
using System;

namespace Lorlelio.SmartGraph3.AutoUpdate.Model
{
    public interface IAutoUpdateManager
    {
        /// <summary>
        /// The (object, EventArgs) shape matches EventHandler, so this method can be attached
        /// directly to a close event.
        /// </summary>
        void OnCloseStatusWindow(object sender, EventArgs ea);

        event Action<string, string, bool, bool, int> StatusChanged;

        void CalcNextAutoCheck();

        bool ManualCheck { get; set; }

        void StartAutoUpdateManagerThread();
    }
}
