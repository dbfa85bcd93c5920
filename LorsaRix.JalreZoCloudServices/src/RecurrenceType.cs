namespace LorsaRix.JalreZoCloudServices {
    /// <summary>
    /// The numeric values are fixed codes, so reordering or inserting members changes the meaning
    /// of every stored value. Only the interval, weekly, monthly and yearly kinds read both
    /// parameters; Daily, Easter and OrthodoxEaster take none. Weekly day numbers start at 1 for
    /// Monday, unlike DayOfWeek where Sunday is 0.
    /// </summary>
    public enum RecurrenceType {
        /// <summary>
        /// The event does not reoccur.
        /// </summary>
        OneTime = 0,

        /// <summary>
        /// The event occurs every RecurrenceParam1 seconds.
        /// </summary>
        Secondly = 1,

        /// <summary>
        /// The event occurs every RecurrenceParam1 minutes.
        /// </summary>
        Minutely = 2,

        /// <summary>
        /// The event occurs every RecurrenceParam1 hours.
        /// </summary>
        Hourly = 3,

        /// <summary>
        /// The event occurs every day.
        /// </summary>
        Daily = 4,

        /// <summary>
        /// Like daily, but exludes holidays given in RecurrenceParam1 in short year format, separated by a semicolon.
        /// </summary>
        WorkDays = 5,

        /// <summary>
        /// The event occurs every RecurrenceParam1 weeks on days listed in RecurrenceParam2, where 1=Monday, 2=Tuesday, 6=Saturday, 7=Sunday.
        /// </summary>
        Weekly = 6,

        /// <summary>
        /// The event occurs every RecurrenceParam1 months on day RecurrenceParam2.
        /// </summary>
        Monthly = 7,

        /// <summary>
        /// The event occurs every year in month RecurrenceParam1 on day RecurrenceParam2.
        /// </summary>
        Yearly = 8,

        /// <summary>
        /// The event occurs every year using Gauss algorithm to calculate the Easter holiday.
        /// </summary>
        Easter = 9,

        /// <summary>
        /// The event occurs every year using Gauss algorithm to calculate the Orthodox Easter holiday.
        /// </summary>
        OrthodoxEaster = 10,

        /// <summary>
        /// A rule that fits none of the kinds above.
        /// </summary>
        CustomFrequency = 11,

        /// <summary>
        /// Several recurrence lines, such as a rule with excluded dates.
        /// </summary>
        MultipleItems = 12,
    }
}
