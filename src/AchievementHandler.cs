/*
 * Wraps Steam achievement checks and unlocks for the overlay. A scene singleton exposes named
 * unlock helpers that map to Steam achievement IDs, and it can report every achievement's state as
 * one JSON string. Every Steam call goes through GetAchievmentIsUnlocked or UnlockAchievement, and
 * both first require a valid SteamClient. The startup achievement is unlocked two seconds after
 * the component is enabled.
 */
using UnityEngine;
using Steamworks.Data;
using Steamworks;
using Newtonsoft.Json;
using XSOverlay;

public class AchievementHandler : MonoBehaviour
{

    [SerializeField]
    private Texture2D BeeTexture;

    /// <summary>
    /// Maps each achievement to its Steam API name; the constant names match the AchievementObject
    /// fields one for one.
    /// </summary>
    public struct AchievementLookUp
    {
        public const string FIRST_START = "ACH_START_OVERLAY";
        public const string OPEN_15WINDOWS = "ACH_15WINDOWS";
        public const string NOVR = "ACH_NOSTEAMVR";
        public const string BROKENBOUNDS = "ACH_BROKENBOUNDS";
        public const string SUMMONBEE = "ACH_SUMMONBEE";
        public const string BRONZE_TYPIST = "ACH_TYPIST_BRONZE";
        public const string SILVER_TYPIST = "ACH_TYPIST_SILVER";
        public const string GOLD_TYPIST = "ACH_TYPIST_GOLD";
        public const string PLATINUM_TYPIST = "ACH_TYPIST_PLATINUM";
        public const string DIAMOND_TYPIST = "ACH_TYPIST_DIAMOND";
        public const string MASTER_TYPIST = "ACH_TYPIST_MASTER";

    }

    /// <summary>
    /// Snapshot of unlock states; Newtonsoft writes each public field under its own name, so these
    /// names become the JSON keys returned by GetAchievementObject.
    /// </summary>
    public struct AchievementObject {
        public bool FIRST_START;
        public bool OPEN_15WINDOWS;
        public bool NOVR;
        public bool BROKENBOUNDS;
        public bool SUMMONBEE;
        public bool BRONZE_TYPIST;
        public bool SILVER_TYPIST;
        public bool GOLD_TYPIST;
        public bool PLATINUM_TYPIST;
        public bool DIAMOND_TYPIST;
        public bool MASTER_TYPIST;
    }

    /// <summary>
    /// Backing field, set by OnEnable or by the first Instance lookup.
    /// </summary>
    private static AchievementHandler _AchievementHandler;
    public static AchievementHandler Instance
    {
        get
        {
            // With no registered instance, the scene is searched (twice on a hit); a miss logs an
            // error and returns null, so callers must handle null.
            if (_AchievementHandler == null)
            {
                if (FindObjectOfType<AchievementHandler>() != null)
                {
                    _AchievementHandler = FindObjectOfType<AchievementHandler>();
                    return _AchievementHandler;
                }
                Debug.LogError("Something in the scene is looking for the Achievement System but there isn't one to be found");
                return null;
            }
            return _AchievementHandler;
        }
    }

    private void OnEnable()
    {
        // The first enabled handler keeps the slot; a later one does not replace it but still
        // schedules its own startup unlock.
        if (_AchievementHandler == null) {
            _AchievementHandler = this;
        }
        // Invoke finds the method by its string name, so renaming UnlockStartupAchievment stops
        // this call without a compile error.
        Invoke("UnlockStartupAchievment", 2);
    }

    public bool GetAchievmentIsUnlocked(string achName)
    {
        // Offline, this reports false, which callers cannot tell apart from a locked achievement.
        if (!SteamClient.IsValid)
        {
            XSTools.logErr("Steam Client is not connected! Could not check for Achievement Complete Status");
            return false;
        }
        Achievement achievement = new Achievement(achName);
        return achievement.State;
    }

    public void UnlockAchievement(string achName)
    {
        if (!SteamClient.IsValid)
        {
            XSTools.log("Steam Client is not connected! Could not unlock achievement!");
            return;
        }
        Achievement achievement = new Achievement(achName);
        // Skipping an already unlocked achievement avoids a second Trigger call and the log line
        // below.
        if (achievement.State)
        {
            return; //We don't need to unlock it
        }
        achievement.Trigger(true);
        XSTools.log("Achievemnet Unlocked: " + achName + "!");
    }

    private void UnlockStartupAchievment()
    {
        UnlockAchievement(AchievementLookUp.FIRST_START);
    }
    public void UnlockNoSteamVRAchievement()
    {
        UnlockAchievement(AchievementLookUp.NOVR);
    }
    public void UnlockBrokenBoundsAchievement()
    {
        UnlockAchievement(AchievementLookUp.BROKENBOUNDS);
    }
    public void UnlockBeeAchievement() 
    {
        UnlockAchievement(AchievementLookUp.SUMMONBEE);
    }

    /// <summary>
    /// Unlocks only the one achievement for the given rank, not the lower tiers; a rank without a
    /// case is ignored.
    /// </summary>
    public void UnlockTypistAchievement(WPMTracker.TypingRank tier)
    {
        switch (tier)
        {
            case WPMTracker.TypingRank.BRONZE:
                UnlockAchievement(AchievementLookUp.BRONZE_TYPIST);
                break;
            case WPMTracker.TypingRank.SILVER:
                UnlockAchievement(AchievementLookUp.SILVER_TYPIST);
                break;
            case WPMTracker.TypingRank.GOLD:
                UnlockAchievement(AchievementLookUp.GOLD_TYPIST);
                break;
            case WPMTracker.TypingRank.PLATINUM:
                UnlockAchievement(AchievementLookUp.PLATINUM_TYPIST);
                break;
            case WPMTracker.TypingRank.DIAMOND:
                UnlockAchievement(AchievementLookUp.DIAMOND_TYPIST);
                break;
            case WPMTracker.TypingRank.MASTER:
                UnlockAchievement(AchievementLookUp.MASTER_TYPIST);
                break;
            default:
                break;
        }
    }

    public string GetAchievementObject() {
        // The struct starts unassigned, so every field must be set below or serializing it will
        // not compile; a new AchievementObject field needs its own line here. With Steam offline
        // every value is false, e.g. {"FIRST_START":false,...}.
        AchievementObject ao;
        ao.FIRST_START = GetAchievmentIsUnlocked(AchievementLookUp.FIRST_START);
        ao.OPEN_15WINDOWS = GetAchievmentIsUnlocked(AchievementLookUp.OPEN_15WINDOWS);
        ao.NOVR = GetAchievmentIsUnlocked(AchievementLookUp.NOVR);
        ao.BROKENBOUNDS = GetAchievmentIsUnlocked(AchievementLookUp.BROKENBOUNDS);
        ao.SUMMONBEE = GetAchievmentIsUnlocked(AchievementLookUp.SUMMONBEE);
        ao.BRONZE_TYPIST = GetAchievmentIsUnlocked(AchievementLookUp.BRONZE_TYPIST);
        ao.SILVER_TYPIST = GetAchievmentIsUnlocked(AchievementLookUp.SILVER_TYPIST);
        ao.GOLD_TYPIST = GetAchievmentIsUnlocked(AchievementLookUp.GOLD_TYPIST);
        ao.PLATINUM_TYPIST = GetAchievmentIsUnlocked(AchievementLookUp.PLATINUM_TYPIST);
        ao.DIAMOND_TYPIST = GetAchievmentIsUnlocked(AchievementLookUp.DIAMOND_TYPIST);
        ao.MASTER_TYPIST = GetAchievmentIsUnlocked(AchievementLookUp.MASTER_TYPIST);
        return JsonConvert.SerializeObject(ao);
    }
}
