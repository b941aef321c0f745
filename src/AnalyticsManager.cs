/*
 * Collects usage data and sends it to Mixpanel. Events raised through XSOEventSystem are merged
 * into EventQueue with a counter per key. Once SteamVR connects, SetupDefaults builds a set of
 * machine and device properties and turns heartbeats on. While analytics are enabled, Update
 * refreshes the typing averages every 60 seconds, sends the queue merged with Defaults as one
 * "Heartbeat" event, and clears the queue. Simple events skip the queue and are sent at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Mixpanel;
using XSOverlay;

public class AnalyticsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later instance removes its own component instead.
    /// </summary>
    public static AnalyticsManager Instance;

    private MixpanelClient AnalyticsClient;
    
    /// <summary>
    /// Holds the properties gathered since the last send; each key K is paired with K_Count, the
    /// number of merges that set it.
    /// </summary>
    private Dictionary<string,object> EventQueue = new Dictionary<string, object>();
    private Dictionary<string,object> Defaults;
    
    private bool CanSendHeartbeats;
    /// <summary>
    /// Starts at 0, so the first heartbeat fires on the first frame after SetupDefaults; the
    /// countdown only runs while SendAnalytics is on.
    /// </summary>
    private float TimeLeftUntilNextHeartbeat;
    
    List<string> ErrorsThisSession = new List<string>();
    
    void Awake()
    {
	    if (Instance != null)
	    {
		    // Destroy(this) removes only this component, not its GameObject.
		    Destroy(this);
		    return;
	    }
	    Instance = this;
	    Initialize();
    }

    void Update()
    {
	    if(!XSettingsManager.Instance.Settings.SendAnalytics) return;
	    if (CanSendHeartbeats)
	    {
		    if (TimeLeftUntilNextHeartbeat <= 0f)
		    {
			    TimeLeftUntilNextHeartbeat = 60f;
			    UpdateTypingAnalytics();
			    PushAnalyticsEventQueue();
			    XSOEventSystem.Current.EventAnalyticsHeartbeat();
		    }
		    else
		    {
			    TimeLeftUntilNextHeartbeat -= Time.deltaTime;
		    }
	    }
    }

    void Initialize()
    {
	    MixpanelConfig.Global.IpAddressHandling = MixpanelIpAddressHandling.None;
	    AnalyticsClient = new MixpanelClient("MIXPANEL_PROJECT_TOKEN");
	    // The HMD and controller details only exist once SteamVR is connected, so Defaults are
	    // built then, and heartbeats stay off until that point.
	    XSOEventSystem.OnSteamVRConnected += SetupDefaults;
	    XSOEventSystem.OnSendAnalytics += MergeEventToQueue;
	    XSOEventSystem.OnSendAnalyticsSimple += PushAnalyticsEventSimple;
    }
    private void SetupDefaults()
    {
	    Defaults = new Dictionary<string, object>();
	    // GetUUID is relied on to fill Settings.UUID, which is read again on the next line so
	    // DistinctId is not empty.
	    if(string.IsNullOrEmpty(XSettingsManager.Instance.Settings.UUID)) XSettingsManager.Instance.GetUUID();
	    Defaults.Add("DistinctId", XSettingsManager.Instance.Settings.UUID);
	    Defaults.Add("Version", Application.isEditor ? "development_" + Application.version : Application.version);
	    Defaults.Add("OS",SystemInfo.operatingSystem);
	    Defaults.Add("GPU",SystemInfo.graphicsDeviceName);
	    Defaults.Add("CPU",SystemInfo.processorType);
	    Defaults.Add("RAM",SystemInfo.systemMemorySize);
	    Defaults.Add("VRAM",SystemInfo.graphicsMemorySize);
	    Defaults.Add("HMD",DeviceManager.Instance.FetchHMDName());
	    var l = DeviceManager.Instance.LookupDeviceByID(DeviceManager.Instance.PoseHandler.leftIndex);
	    var r = DeviceManager.Instance.LookupDeviceByID(DeviceManager.Instance.PoseHandler.rightIndex);
	    // A controller that is not found yet becomes an empty string, and PushAnalyticsEventQueue
	    // retries the lookup on every send while either name is empty.
	    Defaults.Add("Controller_L",l == null ? "" : l.Value.name);
	    Defaults.Add("Controller_R",r == null ? "" : r.Value.name);
	    // These are placeholders that UpdateTypingAnalytics overwrites before each heartbeat.
	    Defaults.Add("AverageWordsTypedPerMinute",0);
	    Defaults.Add("AverageCharactersTypedPerMinute",0);
	    Defaults.Add("AverageTypingSessionLength",0);
	    CanSendHeartbeats = true;
    }

    void UpdateTypingAnalytics()
    {
	    var analytics = KeyboardInputHandler.Instance.WPMTracker.GetTypingAnalytics();
	    Defaults["AverageWordsTypedPerMinute"] = analytics.averageWPM;
	    Defaults["AverageCharactersTypedPerMinute"] = analytics.averageCPM;
	    Defaults["AverageTypingSessionLength"] = analytics.averageSessionLength;
    }

    void MergeEventToQueue(Dictionary<string, object> analyticsEvent, bool forceSendNow)
    {
	    foreach (var obj in analyticsEvent)
	    {
		    var key = obj.Key;
		    var countKey = $"{key}_Count";
		    var exists = EventQueue.ContainsKey(obj.Key);
		    EventQueue[key] = obj.Value;
		    // The count follows whether the value key was already present. For example, merging
		    // {"Theme":"Dark"} and then {"Theme":"Light"} leaves Theme="Light" and Theme_Count=2.
		    EventQueue[countKey] = exists ? (int) EventQueue[countKey] + 1 : 1;
	    }

	    // A forced send ignores the SendAnalytics opt-in check in PushAnalyticsEventQueue. Before
	    // SteamVR connects there are no Defaults, so the event waits in the queue for a heartbeat.
	    if (forceSendNow && Defaults != null) PushAnalyticsEventQueue(true);
    }
    void PushAnalyticsEventQueue(bool force = false)
    {
	    if(!force && !XSettingsManager.Instance.Settings.SendAnalytics) return;
	    // Controllers that connected after SteamVR are picked up here, so later heartbeats carry
	    // their names.
	    if(string.IsNullOrEmpty((string)Defaults["Controller_L"]) || string.IsNullOrEmpty((string)Defaults["Controller_R"]))
	    {
		    var l = DeviceManager.Instance.LookupDeviceByID(DeviceManager.Instance.PoseHandler.leftIndex);
		    var r = DeviceManager.Instance.LookupDeviceByID(DeviceManager.Instance.PoseHandler.rightIndex);
		    if(l != null) Defaults["Controller_L"] = l.Value.name;
		    if(r != null) Defaults["Controller_R"] = r.Value.name;
	    }
	    // De-Dupe EventQueue and Defaults, then Send
	    var queue = EventQueue.Concat(Defaults)
		    .ToLookup(x => x.Key, x => x.Value)
		    .ToDictionary(x => x.Key, g => g.First());
	    // EventQueue is concatenated first and First() is taken per key, so a queued value wins
	    // over a Default with the same key.
	    AnalyticsClient.TrackAsync("Heartbeat", queue); // EventQueue already has Counts generated during initial push, this is all the data for the last 60 seconds.
	    // Clearing after the send makes the next 60-second window count from 1 again.
	    EventQueue.Clear();
    }

    /// <summary>
    /// Sends one named event right away, with no queue, Defaults or counts attached.
    /// </summary>
    void PushAnalyticsEventSimple(string eventName, object eventValue)
    {
	    if(!XSettingsManager.Instance.Settings.SendAnalytics) return;
	    AnalyticsClient.TrackAsync(eventName,eventValue);
    }
}
