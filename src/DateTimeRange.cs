using System;

/// <summary>
/// The span of local time an event runs: from StartDateTime up to, not including, EndDateTime.
/// </summary>
public struct DateTimeRange
{
    public DateTimeRange(DateTime start, DateTime end)
    {
        StartDateTime = start;
        EndDateTime = end;
    }

    public DateTime StartDateTime { get; private set; }

    public DateTime EndDateTime { get; private set; }

    public bool Contains(DateTime date)
    {
        return date >= StartDateTime && date < EndDateTime;
    }
}
