/*
 * Singleton clock for the UI. About once every UpdateOffset seconds it advances a session-length
 * counter and reads the local date and time into public fields and static formatted strings. It
 * then raises the time-update event. A separate hour event, carrying a TimeInformation payload,
 * fires whenever the clock hour changes. The date and time formats come from settings.
 */
using UnityEngine;
using XSOverlay;

public class UpdateDateTime : MonoBehaviour
{
    public static UpdateDateTime Instance;


    /// <summary>
    /// 25 is outside the 0 to 23 range, so the first check always sees a change and fires the hour
    /// event.
    /// </summary>
    private int CurrentHour = 25;
    private int CurrentMinute = 25;

    /// <summary>
    /// Starts as the first due time. After the first tick it holds the next due time in Time.time
    /// seconds.
    /// </summary>
    public static float GenericUpdateRate = 1f;
    
    private float timer = 0;

    private int tsshours;
    private int tssminutes;
    private int tssseconds;

    /// <summary>
    /// Copied from the initial GenericUpdateRate in Start, and used as the tick interval from then
    /// on.
    /// </summary>
    public static float UpdateOffset;
    public static string timeSinceStartup;
    public static string CurrentDate;
    public static string CurrentTime;

    public int SystemTime24Hour;
    public int SystemTime24Minute;
    public int SystemTime24Second;
    public int SystemTime24Milliseconds;

    public int SystemDateDay;
    public int SystemDateMonth;
    public int SystemDateYear;
    public int SystemDateTimeZoneOffset;

    public DateTimeInformation Current;
    public TimeInformation _TimeInformation = new TimeInformation();

    private void Awake()
    {
        // A second instance removes only this component, not its GameObject.
        if (Instance == null)
            Instance = this;
        else
            Destroy(this);
    }

    private void Start()
    {
        UpdateOffset = GenericUpdateRate;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        // Example: with an offset of 1, a tick at Time.time 1.02 sets the next due time to 2.02.
        if (Time.time >= GenericUpdateRate)
        {
            GenericUpdateRate = Time.time + UpdateOffset;
            UpdateTimeSinceStartup();
            GetDateTime();
            XSOEventSystem.Current.EventUpdateTime();
        }
    }

    private void UpdateTimeSinceStartup()
    {
        // timer counts seconds within the current minute. At 60 or more it is zeroed, dropping any
        // fraction, and a minute is carried.
        tssseconds = (int)timer;
        if (tssseconds > 59)
        {
            timer = 0;
            tssseconds = 0;
            tssminutes++;
        }
        if (tssminutes > 59)
        {
            tssminutes = 0;
            tsshours++;
        }
        // Example: 1 hour, 5 minutes and 9 seconds formats as "01:05:09".
        timeSinceStartup = string.Format("{0:D2}:{1:D2}:{2:D2}", tsshours, tssminutes, tssseconds);
        Current.CurrentSessionLength = timeSinceStartup;
    }

    private void GetDateTime()
    {
        string TimeString = "";
        string DateString = "";
        System.DateTime now = System.DateTime.Now;

        SystemTime24Hour = now.Hour;
        SystemTime24Minute = now.Minute;
        SystemTime24Second = now.Second;
        SystemTime24Milliseconds = now.Millisecond;

        SystemDateDay = now.Day;
        SystemDateMonth = now.Month;
        SystemDateYear = now.Year;
        // BaseUtcOffset excludes daylight saving time. UTC+5:30 gives 330.
        SystemDateTimeZoneOffset = (int)System.TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;


        // A DateFormat other than 0, 1 or 2 leaves DateString empty.
        switch (XSettingsManager.Instance.Settings.DateFormat)
        {
            case 0: DateString = now.ToString("ddd dd/MM/yyyy"); break;
            case 1: DateString = now.ToString("ddd MM/dd/yyyy"); break;
            case 2: DateString = now.ToString("ddd yyyy/MM/dd"); break;
        }

        if (XSettingsManager.Instance.Settings.ContinentalTimeFormat == true)
        {
            TimeString = now.ToString("HH:mm");
        }
        else
        {
            // Twelve-hour format with an AM/PM designator, for example "03:07 PM".
            TimeString = now.ToString("hh:mm tt");
        }

        CurrentDate = DateString;
        CurrentTime = TimeString;

        DoHourMinuteUpdates(now);
        this.Current.Time = TimeString;
        this.Current.Date = DateString;
    }

    private void DoHourMinuteUpdates(System.DateTime currTime)
    {
        if (CurrentHour != currTime.Hour)
        {
            CurrentHour = currTime.Hour;
            // "%h" gives the 12-hour hour without a leading zero, so 15:00 gives "3". Minute is
            // never filled in here.
            _TimeInformation.Hour = currTime.ToString("%h");
            _TimeInformation.AM = currTime.Hour < 12;
            XSOEventSystem.Current.EventUpdateHour(_TimeInformation);
        }
    }
}

/// <summary>
/// Payload for the hour event. Only Hour and AM are set by DoHourMinuteUpdates.
/// </summary>
public class TimeInformation
{
    public string Hour = "";
    public string Minute = "";
    public bool AM;
}
