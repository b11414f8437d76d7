/*
 * Declares a GUI client that is identified by a client id and a user id.
 */
using System;

namespace Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model
{
    public interface ISG3GuiClient 
    {
        Guid ClientId { get; set; }
        Guid UserId { get; set; }
    }
}
