using System;

/// <summary>
/// The clock values UpdateDateTime keeps and the API sends as UpdateDateTime; the field names are
/// the message's keys.
/// </summary>
[Serializable]
public class DateTimeInformation
{
    public string Time = "";
    public string Date = "";
    public string CurrentSessionLength = "";
}
