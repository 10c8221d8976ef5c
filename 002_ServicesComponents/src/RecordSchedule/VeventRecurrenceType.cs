namespace Services.Components.RecordSchedule
{
    /// <summary>
    /// The FREQ values of an RFC 5545 recurrence rule.
    /// </summary>
    public enum VeventRecurrenceType
    {
        Secondly,
        Minutely,
        Hourly,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
