/*
 * Returns outcome labels and a list of outcome records, each with a timestamp, an outcome string
 * and a type string.
 */
using System;
using System.Collections.Generic;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class OutcomeStatisticsResponse
    {
        public IEnumerable<Label> Labels { get; set; }
        public IEnumerable<OutcomeData> Outcomes { get; set; }
    }

    public class OutcomeData
    {
        public DateTimeOffset Date { get; set; }
        public string Outcome { get; set; }
        public string Type { get; set; }
    }
}
