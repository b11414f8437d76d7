/*
 * Contract for a protocol event file: AppendEvent adds one event, and ReadProtocolEvents fills a
 * caller's list for a date range, each reporting success.
 */
using System;
using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.Device.Model;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;

namespace Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation
{
    interface IProtocolDataFile
    {
        bool AppendEvent(string file_name, IProtocolEvent evt);
        bool ReadProtocolEvents(string file_name, DateTime start_date, DateTime end_date, IList<IProtocolEvent> event_list);
    }
}
