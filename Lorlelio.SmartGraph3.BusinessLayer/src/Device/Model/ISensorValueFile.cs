/*
 * Declares file storage for sensor values, where each call names its file and passes a protocol
 * manager. Callers can write one value or read the first or last value through a ref. They can
 * also read values between two dates into a list they supply, while IsOpen and CloseFile handle
 * the open file.
 */
using System;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Device.Model
{
    public interface ISensorValueFile
    {
        bool IsOpen();
        void CloseFile();
        bool WriteSensorValue(IProtocolManager protocol_manager, string file_name, ISensorValue val);
        bool ReadFirstValue(IProtocolManager protocol_manager, string file_name, ref ISensorValue value);        //only read first value
        bool ReadLastValue(IProtocolManager protocol_manager, string file_name, ref ISensorValue value);       //only read last value
        bool ReadSensorValues(IProtocolManager protocol_manager, string file_name, DateTime start_date, DateTime end_date, ISensorValueList value_list);
    }
}
