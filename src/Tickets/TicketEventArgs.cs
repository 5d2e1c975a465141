/*
 * Carries the tickets involved in a take event; the list passed in is stored as given, not copied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tickets
{
    public class TicketEventArgs : EventArgs
    {
        public TicketEventArgs(List<Ticket> tickets)
        {
            this.Tickets = tickets;
        }

        public List<Ticket> Tickets { get; }
    }
}
