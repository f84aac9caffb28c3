/*
 * Declares a logger that takes a pushed thread update with its creation time and logs it when it
 * is notifiable.
 */
using System;
using Valvirel.Ticket.PublicDto;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IPushUpdatesLogger
    {
        void AddUpdateToLogIfNotifiable(IPatientThreadTransportItem update, DateTime updateCreatedTime);
    }
}
