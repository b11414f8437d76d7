/*
 * Holds the GUI configuration data and offers bool-returning methods to read it and write it.
 */
using Lorlelio.SmartGraph3.GUI.ConfigData.Model;

namespace Lorlelio.SmartGraph3.AppConfig.Model
{
    public interface IGuiConfigDataProxy
    {
        IGuiConfigData ConfigData { get; }

        bool ReadGuiConfigData();

        bool WriteGuiConfigData();
    }
}
