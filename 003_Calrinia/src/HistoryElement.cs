/*
 * Serializable record of one server: ID, address and port, an optional label, the last connection
 * timestamp, bookmark and history-tracking flags, and preformatted clock and calendar strings. The
 * main constructor derives both flags from its inputs and the copy constructor duplicates every
 * field. Elements sort by LastConnection and count as equal when they share an ID or share address
 * and port.
 */
using System;
[Serializable]
public class HistoryElement : IComparable
{
    public ulong ID;

    public string Address;

    public uint Port;

    public string Label;

    public ulong LastConnection;

    public bool IsBookmarked;

    public bool IsTrackedInHistory;

    public string FormattedConnectionClock;

    public string FormattedConnectionCalendar;

    public HistoryElement(string address, uint port, ulong lastConnection, ulong newID = 0, string label = "")
    {

        // An ID of 0 means generate one: the hash of the current timestamp string cast to ulong,
        // so negative hashes turn into very large values and elements created at the same
        // timestamp get the same ID.
        if (newID == 0)
        {
            ID = (ulong) DateTime.Now.ToTimestamp().GetHashCode();
        }
        else
        {
            ID = newID;
        }

        Address = address;

        Port = port;

        // A non-empty label makes a bookmark and a non-zero lastConnection makes a tracked entry,
        // e.g. port 80, lastConnection 0 and label "Lab" give a bookmarked but untracked element.
        IsBookmarked = label.Length > 0;
        LastConnection = lastConnection;
        IsTrackedInHistory = lastConnection != 0;
        Label = label;

        // FromTimestamp runs even for 0; its index 0 (clock) and index 1 (calendar) are kept only
        // when lastConnection > 0, and dash placeholders are stored otherwise.
        var dateTimeFromTimestamp = DateTimeExtensions.FromTimestamp(lastConnection.ToString());
        FormattedConnectionClock = (lastConnection > 0) ? dateTimeFromTimestamp[0] : "--:--:--";
        FormattedConnectionCalendar = (lastConnection > 0) ? dateTimeFromTimestamp[1] : "--/--/--";
    }

    public HistoryElement(HistoryElement other)
    {
        ID = other.ID;
        Address = other.Address;
        Port = other.Port;
        IsBookmarked = other.IsBookmarked;
        LastConnection = other.LastConnection;
        IsTrackedInHistory = other.IsTrackedInHistory;
        Label = other.Label;
        FormattedConnectionClock = other.FormattedConnectionClock;
        FormattedConnectionCalendar = other.FormattedConnectionCalendar;
    }
    public int CompareTo(object other)
    {
        if (other is HistoryElement otherElement)
        {
            return LastConnection.CompareTo(otherElement.LastConnection);
        }
        // For anything that is not an element, ulong.CompareTo(object) returns 1 for null and
        // throws ArgumentException for any value that is not a ulong.
        return LastConnection.CompareTo(other);
    }
    public override string ToString()
    {
        return $"HistoryElement-{ID}: {Label} \n{Address}:{Port} - " + 
               $"{FormattedConnectionCalendar}/{FormattedConnectionClock}\nTracked:{IsTrackedInHistory} Bookmarked:{IsBookmarked}";
    }

    public override bool Equals(object obj)
    {
        HistoryElement element = obj as HistoryElement;
        // && binds tighter than ||, so address and port must both match when the IDs differ.
        return element != null && (element.ID == ID || element.Address == Address && element.Port == Port);
    }

}
