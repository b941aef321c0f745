/*
 * Each frame, writes the current date, the current time or the time since startup, as held by
 * UpdateDateTime, into the TMP text on this object. The Value field selects which of these is
 * shown.
 */
using TMPro;
using XSOverlay;
using UnityEngine;

public class FetchDateTimeStartup : MonoBehaviour
{
    public enum ValueToFetch { 
        CurrentDate,
        CurrentTime,
        TimeSinceStartup
    }
    public ValueToFetch Value;

    private TMP_Text textToSet;
    private void OnEnable()
    {
        // The text component is fetched in OnEnable; if none exists, Update does nothing.
        textToSet = this.GetComponent<TMP_Text>();
    }

    // Update is called once per frame
    void Update()
    {
        if (textToSet != null)
        {
            // Any value outside the three enum cases leaves the text unchanged.
            switch (Value)
            {
                case ValueToFetch.CurrentDate:
                    XSTools.SetTMPUIText(textToSet, UpdateDateTime.CurrentDate);
                    break;
                case ValueToFetch.CurrentTime:
                    XSTools.SetTMPUIText(textToSet, UpdateDateTime.CurrentTime);
                    break;
                case ValueToFetch.TimeSinceStartup:
                    XSTools.SetTMPUIText(textToSet, UpdateDateTime.timeSinceStartup);
                    break;
            }
        }
    }
}
