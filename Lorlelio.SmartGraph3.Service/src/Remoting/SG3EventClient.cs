using System.Collections.Generic;
using Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events.Model;
using System;
using Events = Lorlelio.SmartGraph3.BusinessLayer.AppBackground.Events;

namespace Lorlelio.SmartGraph3.Service.Remoting
{
    /// <summary>
    /// handling class for event queue - contains 1 list per remote client
    /// </summary>
    internal class SG3EventClient
    {
        /// <summary>
        /// consturctor
        /// </summary>
        /// <param name="client_id">client ID of the list to be created</param>
        public SG3EventClient(Guid client_id)
        {
            // ClientId is fixed at construction and matches the dictionary key the entry is stored
            // under.
            ClientId = client_id;
            // The entry starts with an empty list, so polling a new client returns no events
            // rather than null.
            EventList = new List<ISG3BackgroundEvent>();
        }

        /// <summary>
        /// returns the client ID of the user who's events are stored in this list
        /// </summary>
        public Guid ClientId
        {
            get;
            private set;
        }

        /// <summary>
        /// defines the time in ticks when a user has been polling the last time (used for timeout of a not existing client)
        /// </summary>
        public long LastIoTicks
        {
            // Stays 0 until the first poll sets it; a 0 value would count as expired at the next
            // timeout check.
            get;
            set;
        }

        /// <summary>
        /// list with events to be sent to GUI
        /// </summary>
        public IList<ISG3BackgroundEvent> EventList
        {
            // The setter lets a poll swap in a new list, so the returned list belongs to the
            // caller.
            get;
            set;
        }
    }
}
