/*
 * Manages the Steam client for a single owning instance. The first SteamManager to wake claims
 * s_instance and initialises SteamClient. Disable, destroy and quit each call the shutdown
 * routine, which acts only for the owner and clears s_instance first, so later calls do nothing.
 * The Instance getter creates a new GameObject with this component when none exists.
 */
using Steamworks;
using UnityEngine;

/// <summary>
/// Main Steam Manager. If you have to edit it, it's better to create a new Monobehaviour.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    private const uint SteamAppIdPlaceholder = 0;

    protected static SteamManager s_instance;
    protected static SteamManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                // AddComponent runs Awake at once, and that Awake is what sets s_instance.
                var obj = new GameObject("SteamManager");
                return obj.AddComponent<SteamManager>();
            }
            return s_instance;
        }
    }

    bool m_bInitialized = false;

    private void Awake()
    {
        if (s_instance == null)
            s_instance = this;
        else
        {
            // DestroyImmediate removes only this component, not its GameObject.
            DestroyImmediate(this);
        }

        SteamClient.Init(SteamAppIdPlaceholder);
        m_bInitialized = true;
    }

    private void OnDisable()
    {
        ShutdownSteamClient();
    }

    private void OnDestroy()
    {
        ShutdownSteamClient();
    }

    private void OnApplicationQuit()
    {
        ShutdownSteamClient();
    }

    private void ShutdownSteamClient()
    {
        // For example, OnDisable followed by OnDestroy shuts down once, because the first call
        // clears s_instance.
        if (s_instance != this)
            return;

        s_instance = null;

        if (!m_bInitialized)
            return;
        
        SteamClient.Shutdown();
        XSOverlay.XSTools.log("Shutting down Steam services.");
    }
}   
