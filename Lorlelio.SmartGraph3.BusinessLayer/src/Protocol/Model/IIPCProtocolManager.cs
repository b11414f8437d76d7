/*
 * Declares how events are added to the protocol and how entries between two dates are read into a
 * caller's list. AddEvent takes the client, error flag, element type and id, event type, error
 * code and extra texts. It also takes whether to notify the user and whether to log the event,
 * which defaults to true.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;
using Lorlelio.SmartGraph3.BusinessLayer.DataSource.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    public interface IIPCProtocolManager
    {
        void AddEvent(ISG3GuiClient client, bool is_error, ElementTypeEnum element_type, Guid element_id, EventTypeEnum event_type, SG3ErrorCodeEnum sg3_error_code, string additional_object_info, string additional_error_text, bool notify_user, bool log_event = true);
        bool GetProtocolEntries(DateTime start_date, DateTime end_date, ref System.Collections.Generic.List<IProtocolEvent> evt_list);
    }
}
