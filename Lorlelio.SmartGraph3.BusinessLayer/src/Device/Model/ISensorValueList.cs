/*
 * Declares a list of sensor values that can return a copy of itself.
 */
using System.Collections.Generic;


namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface ISensorValueList : IList<ISensorValue>
    {
        ISensorValueList GetCopy();
    }
}
