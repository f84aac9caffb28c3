/*
 * Outcome statistics response: the list of labels plus dated outcome rows, whose Outcome and Type
 * are plain strings rather than enums.
 */
using System;
using System.Collections.Generic;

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
