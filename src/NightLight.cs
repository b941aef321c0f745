using DG.Tweening;
using UnityEngine;
using XSOverlay;

/// <summary>
/// Tints its overlay toward a warmer color when the night light is on, either always or by hour
/// schedule.
/// </summary>
public class NightLight : MonoBehaviour
{
    private Unity_Overlay Overlay = default;
    public Color TargetColor = Color.white;
    
    /// <summary>
    /// Colour temperature in kelvin used for full intensity; intensity lerps from white toward it.
    /// </summary>
    [SerializeField] private float MaxRedKelvinShift = 2000f;
    [SerializeField] private Color MaxColorShift = default;

    private XSSettings Settings;

    private Tween ColorShift = default;

    private void OnEnable()
    {
        if (Overlay == null)
        {
            Overlay = GetComponentInChildren<Unity_Overlay>();
        }
        Settings = XSettingsManager.Instance.Settings;

        // Computed once per enable, so changing the temperature field while enabled has no effect
        // until the next enable.
        MaxColorShift = GetRGBFromTemperature(MaxRedKelvinShift);

        CheckOnEnable();
        

        SubscribeToEvents();

    }

    private void OnDisable()
    {
        UnsubscribeToEvents();
    }

    private void SubscribeToEvents()
    {
        XSOEventSystem.OnUpdateHour += UpdateHour;
        XSettingsManager.SetNightLight += SetNightLight;
    }

    private void UnsubscribeToEvents()
    {
        XSOEventSystem.OnUpdateHour -= UpdateHour;
        XSettingsManager.SetNightLight -= SetNightLight;
    }

    private void UpdateHour(TimeInformation timeInformation)
    {
        if (Settings.NightLight && Settings.NightLightSchedule)
        {
            // Hour arrives as text and must parse as an int, or this throws.
            int hour = int.Parse(timeInformation.Hour);
            bool startsAtAM = Settings.NightLightStartAMPM;
            bool endsAtAM = Settings.NightLightEndAMPM;
            bool isAM = timeInformation.AM;

            DoLight(isAM, startsAtAM, endsAtAM, hour, false);

            return;
        }
        else
        {
            return;
        }


    }


    private void SetNightLight(bool toNightLight)
    {
        if (toNightLight)
        {
            if (Settings.NightLightSchedule)
            {
                int hour = int.Parse(UpdateDateTime.Instance._TimeInformation.Hour);
                bool startsAtAM = Settings.NightLightStartAMPM;
                bool endsAtAM = Settings.NightLightEndAMPM;
                bool isAM = UpdateDateTime.Instance._TimeInformation.AM;

                DoLight(isAM, startsAtAM, endsAtAM, hour, false);
                return;
            }
            else
            {
                StartColorShiftPeriod(toNightLight, false);

                return;
            }

        }
        else
        {
            StartColorShiftPeriod(toNightLight, false);

            return;
        }

    }

    private void CheckOnEnable()
    {
        if (Settings.NightLight == true)
        {
            if (Settings.NightLightSchedule == true)
            {
                // Before the clock's first tick the hour is empty; that tick's hour event applies
                // the schedule then.
                if (!int.TryParse(UpdateDateTime.Instance._TimeInformation.Hour, out int hour)) return;
                bool startsAtAM = Settings.NightLightStartAMPM;
                bool endsAtAM = Settings.NightLightEndAMPM;
                bool isAM = UpdateDateTime.Instance._TimeInformation.AM;

                DoLight(isAM, startsAtAM, endsAtAM, hour, true);
            }
            else
            {
                StartColorShiftPeriod(Settings.NightLight, true);
            }
        }
    }

    /// <summary>
    /// Kills any running shift so two tweens do not fight over colorTint, then fades over 1 s or
    /// sets the tint at once.
    /// </summary>
    private void StartColorShiftPeriod(bool toNightLight, bool noTransition)
    {
        if (ColorShift != null && ColorShift.IsPlaying())
        {
            ColorShift.Kill(false);
        }

        // Intensity 0 gives white and 1 gives the full warm color; for example, 0.5 lands halfway
        // between.
        Color nightLightColor = Color.Lerp(Color.white, MaxColorShift, Settings.NightLightIntensity);
        TargetColor = toNightLight == true ? nightLightColor : Color.white;

        if (noTransition)
        {
            if (toNightLight)
            {
                // Brightness is folded into the tint, so a later brightness change is not applied
                // until the next shift.
                Overlay.colorTint = nightLightColor * Overlay.Brightness;
            }
            else
            {
                Overlay.colorTint = Color.white * Overlay.Brightness;
            }

            return;
        }

        if (toNightLight)
        {
            ColorShift = DOTween.To(
                () => Overlay.colorTint,
                x => Overlay.colorTint = x,
                nightLightColor * Overlay.Brightness,
                1f);
        }
        else
        {
            ColorShift = DOTween.To(
                () => Overlay.colorTint,
                x => Overlay.colorTint = x,
                Color.white * Overlay.Brightness,
                1f);
        }
    }

    private Color GetRGBFromTemperature(float temperature)
    {
        return Mathf.CorrelatedColorTemperatureToRGB(temperature);
    }

    /// <summary>
    /// Checks run in order and each may start a shift that kills the one before, so the last
    /// matching check decides the result. Hours are on the 12-hour clock, where 12 counts as 0
    /// (12 noon comes before 1 PM).
    /// </summary>
    private void DoLight(bool isAM, bool startsAtAM, bool endsAtAM, int hour, bool noTransition)
    {
        hour %= 12;
        if (isAM && startsAtAM | endsAtAM)// is AM && starts at AM or ends at AM
        {
            if (startsAtAM && hour >= Settings.NightLightStartHour % 12) // starts at AM, and hour is >= start hour
            {
                StartColorShiftPeriod(true, noTransition);
            }

            if (endsAtAM && hour >= Settings.NightLightEndHour % 12) // ends at AM and hour is >= end hour
            {
                StartColorShiftPeriod(false, noTransition);
            }
        }

        if (!isAM) // is not AM (is PM)
        {
            if (!startsAtAM || !endsAtAM)
            {
                if (!startsAtAM && hour >= Settings.NightLightStartHour % 12) // not startsAtAM (starts at PM)
                {
                    StartColorShiftPeriod(true, noTransition);
                }

                if (!endsAtAM && hour >= Settings.NightLightEndHour % 12) // not endsAtAM (ends at PM)
                {
                    StartColorShiftPeriod(false, noTransition);
                }
            }
        }

        if (isAM && !startsAtAM && endsAtAM) // is AM && starts at PM && ends at AM (runs past midnight)
        {
            StartColorShiftPeriod(true, noTransition);
        }

        if (isAM && endsAtAM && hour >= Settings.NightLightEndHour % 12) // is AM && ends at AM && hour is >= end hour
        {
            StartColorShiftPeriod(false, noTransition);
        }
    }
}
