/*
 * Holds the identity of one GUI client: a client id and a user id. The constructor either
 * generates a fresh client id or leaves it empty, and the user id is assigned afterwards by the
 * caller.
 */
using System;
using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Model;

namespace Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation
{
    /// <summary>
    /// class SG3GuiClient
    /// </summary>
    [Serializable]
    public class SG3GuiClient : ISG3GuiClient
    {
        /// <summary>
        /// constructor SG3GuiClient
        /// </summary>
        /// <param name="new_guid">new guid?</param>
        public SG3GuiClient(bool new_guid)
        {
            // A false argument gives Guid.Empty, which callers use for placeholder clients that
            // are not tied to a live session.
            if (new_guid)
            {
                ClientId = Guid.NewGuid();
            }
            else
            {
                ClientId = Guid.Empty;
            }
        }
        public Guid ClientId
        {
            get;
            set;
        }
        public Guid UserId
        {
            get;
            set;
        }
    }
}
