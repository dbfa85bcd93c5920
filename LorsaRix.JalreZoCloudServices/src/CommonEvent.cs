using System;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// A calendar event in the form shared by every provider.
    /// </summary>
    public class CommonEvent
    {
        public string Id { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime? ChangeDate { get; set; }
        public bool AllDay { get; set; }
        public string Name { get; set; }
        public string Obs { get; set; }
        public string Kind { get; set; }
        public string Location { get; set; }
        public string Source { get; set; }
        public string Status { get; set; }
        public string Url { get; set; }
        public Importance Importance { get; set; } = Importance.Normal;
        public Frequency Frequency { get; set; } = new Frequency();
        /// <summary>
        /// Minutes before the start; 0 means the calendar's default reminder, null no reminder.
        /// </summary>
        public int? AlarmLeadTime { get; set; }
    }

    /// <summary>
    /// How an event repeats; the meaning of the two parameters is given on each RecurrenceType.
    /// Lists in a parameter are separated by commas.
    /// </summary>
    public class Frequency
    {
        public RecurrenceType Recurrence { get; set; }
        public string RecurrenceParam1 { get; set; }
        public string RecurrenceParam2 { get; set; }
    }
}
