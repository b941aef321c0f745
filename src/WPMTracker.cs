/*
 * Measures typing speed from key presses grouped into sessions, and unlocks typist achievements
 * when a session holds a rank's words-per-minute threshold long enough. Each key press ends the
 * session after more than ten idle seconds and starts a new one when none is active. A key counts
 * only if the recent keys are varied enough; counted keys update CPM, WPM and per-rank times.
 * Ended sessions add their length to a running total, and FlushSessions resets the history on each
 * analytics heartbeat.
 */
using System.Collections.Generic;
using UnityEngine;
using WindowsInput.Native;
using XSOverlay;

public class WPMTracker
{
    private KeyboardTypingSession currentSession = new KeyboardTypingSession();
    private List<KeyboardTypingSession> typingSessions = new List<KeyboardTypingSession>();
    private float timeSpentTypingAcrossAllSessions;
    private VirtualKeyCode[] lastKeysPressed;
    private int currentKeyIndex;

    private int secondsUntilTypingSessionInteractionTimeout = 10;
    private int averageCharactersPerWord = 5;
    private float timeNeededToUnlockAchievementTier = 5f;
    private float sessionLengthNeededToUnlockAchievements = 10f;

    /// <summary>
    /// Minimum WPM for each rank; each session's typingTierTimes has one slot per entry, paired by
    /// enumeration position.
    /// </summary>
    private Dictionary<TypingRank, int> typingAchievementTiers = new Dictionary<TypingRank, int>()
    {
        { TypingRank.BRONZE, 20 },
        { TypingRank.SILVER, 30 },
        { TypingRank.GOLD, 40 },
        { TypingRank.PLATINUM, 50 },
        { TypingRank.DIAMOND, 55 },
        { TypingRank.MASTER, 60 }
    };

    public class KeyboardTypingSession
    {
        public bool isSessionActive;
        public int wordsPerMinute;
        public int charactersPerMinute;
        public int wordsTyped;
        public int charactersTyped;
        public float sessionLength;
        public float sessionStartTime;
        public float sessionLastInteractionTime;
        public List<float> typingTierTimes;
    }

    public struct KeyboardTypingSessionAnalytics
    {
        public List<KeyboardTypingSession> typingSessions;
        public int averageWPM;
        public int averageCPM;
        public float averageSessionLength;
        public float timeSpentTypingTotal;
    }

    public enum TypingRank
    {
        BRONZE,
        SILVER,
        GOLD,
        PLATINUM,
        DIAMOND,
        MASTER
    }

    public void Initialize()
    {
        Debug.Log("Keyboard Words Per Minute Tracker Initialized");
        XSOEventSystem.OnAnalyticsHeartbeat += FlushSessions;
    }

    public void FlushSessions()
    {
        timeSpentTypingAcrossAllSessions = 0f;
        typingSessions.Clear();
        // The current session stays as the only entry, so analytics after a flush still include
        // it; its length joins the total only if it later ends.
        typingSessions.Add(currentSession);
    }

    private void StartNewTypingSession()
    {
        Debug.Log("New typing session started.");
        currentSession = new KeyboardTypingSession();
        currentSession.sessionStartTime = Time.time;
        currentSession.sessionLastInteractionTime = Time.time;
        currentSession.isSessionActive = true;
        // The list is zero-filled with one slot per rank, so the tier loop can add to any index
        // without growing it.
        currentSession.typingTierTimes = new List<float>(new float[typingAchievementTiers.Count]);
        typingSessions.Add(currentSession);
        // A new buffer holds only default codes, so the first key of a session always yields fewer
        // than two unique keys and is never counted.
        lastKeysPressed = new VirtualKeyCode[averageCharactersPerWord];
    }

    public void EndSession()
    {
        if (typingSessions.Count == 0)
            return;

        timeSpentTypingAcrossAllSessions += currentSession.sessionLength;
        currentSession.isSessionActive = false;
        Debug.Log(string.Format("Last typing session ended: {0}s | Total time spent typing: {1}s", currentSession.sessionLength, timeSpentTypingAcrossAllSessions));
    }

    public void RegisterTypingSessionInteraction(VirtualKeyCode keyCode)
    {
        // Length is refreshed in whole seconds before the idle check, so an ending session
        // includes the idle gap: start at 0 s, last key at 20 s and next key at 35 s give a length
        // of 35, and the 15 s gap exceeds 10, which ends it.
        currentSession.sessionLength = (int)(Time.time - currentSession.sessionStartTime);

        if (Time.time - currentSession.sessionLastInteractionTime > secondsUntilTypingSessionInteractionTimeout)
        {
            EndSession();
        }

        if (!currentSession.isSessionActive)
        {
            StartNewTypingSession();
        }

        if (!currentSession.isSessionActive)
            return;

        float timeSinceLastKey = Time.time - currentSession.sessionLastInteractionTime;
        currentSession.sessionLastInteractionTime = Time.time;

        lastKeysPressed[currentKeyIndex] = keyCode;
        currentKeyIndex++;
        if (currentKeyIndex >= averageCharactersPerWord)
        {
            currentKeyIndex = 0;
        }

        // Only keys appearing exactly once in the five-key buffer are counted, e.g. A, B, C, A, B
        // yields 1 and is skipped, while A, B, C, D, A yields 3 and counts.
        if (CheckUniqueKeys() < 2)
            return;

        currentSession.charactersTyped++;
        if (currentSession.charactersTyped % averageCharactersPerWord == 0)
        {
            currentSession.wordsTyped++;
        }

        float elapsed = Time.time - currentSession.sessionStartTime;
        // Rates use the full elapsed time and truncate: 50 characters and 10 words after 20 s give
        // 150 CPM and 30 WPM.
        currentSession.charactersPerMinute = (int)(currentSession.charactersTyped / elapsed * 60f);
        currentSession.wordsPerMinute = (int)(currentSession.wordsTyped / elapsed * 60f);

        int tierIndex = 0;
        foreach (KeyValuePair<TypingRank, int> tier in typingAchievementTiers)
        {
            // Once the session passes 10 s, every rank at or below the current WPM accrues the gap
            // since the last key. Past 5 s accrued, the unlock call repeats on each later
            // qualifying key.
            if (currentSession.wordsPerMinute >= tier.Value && currentSession.sessionLength > sessionLengthNeededToUnlockAchievements)
            {
                currentSession.typingTierTimes[tierIndex] += timeSinceLastKey;
                if (currentSession.typingTierTimes[tierIndex] > timeNeededToUnlockAchievementTier)
                {
                    AchievementHandler.Instance.UnlockTypistAchievement(tier.Key);
                }
            }
            tierIndex++;
        }
    }

    private int CheckUniqueKeys()
    {
        int uniqueCount = 0;
        for (int i = 0; i < lastKeysPressed.Length; i++)
        {
            bool isUnique = true;
            for (int j = 0; j < lastKeysPressed.Length; j++)
            {
                if (i != j && lastKeysPressed[i] == lastKeysPressed[j])
                {
                    isUnique = false;
                    break;
                }
            }
            if (isUnique)
            {
                uniqueCount++;
            }
        }
        return uniqueCount;
    }

    /// <summary>
    /// With no sessions recorded the averages are zero.
    /// </summary>
    public KeyboardTypingSessionAnalytics GetTypingAnalytics()
    {
        KeyboardTypingSessionAnalytics analytics = new KeyboardTypingSessionAnalytics();
        analytics.typingSessions = typingSessions;
        analytics.timeSpentTypingTotal = timeSpentTypingAcrossAllSessions;
        // Only ended sessions add to the total, yet the divisor counts every listed session,
        // active ones included.
        analytics.averageSessionLength = timeSpentTypingAcrossAllSessions / Mathf.Max(1, typingSessions.Count);

        int totalWPM = 0;
        int totalCPM = 0;
        foreach (KeyboardTypingSession session in typingSessions)
        {
            totalWPM += session.wordsPerMinute;
            totalCPM += session.charactersPerMinute;
        }

        // Integer division truncates: 45 and 60 WPM over two sessions average 52.
        analytics.averageWPM = totalWPM / Mathf.Max(1, typingSessions.Count);
        analytics.averageCPM = totalCPM / Mathf.Max(1, typingSessions.Count);
        return analytics;
    }
}
