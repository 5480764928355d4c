/*
 * Event data carrying one Prenotazione, passed to the constructor and stored by reference in
 * Reservation.
 */
using System;
using Prometheus.Core.Entities;
namespace Prometheus.Core.EventsArgs
{
    public class ReservationEventArgs : System.EventArgs
    {
        public Prenotazione Reservation { get; set; }

        public ReservationEventArgs(Prenotazione Reservation)
        {
            this.Reservation = Reservation;
        }
    }
}
