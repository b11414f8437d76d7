/*
 * Declares an event type entry pairing an EventTypeEnum with its description and text form.
 */
using System;
using System.ComponentModel;

using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;

namespace Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model
{
    public interface IProtocolEntryEventType
    {
        EventTypeEnum EventType { get; }
        String Description { get; }
        String ToString();
    }
}
