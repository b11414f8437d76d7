/*
 * Declares starting and stopping the program's API.
 */
namespace Lorlelio.SmartGraph3.BusinessLayer.SmartGraph3API.Model
{
    public interface IIPCSmartGraph3API
    {
        void StartAPI();
        void StopAPI();
    }
}
