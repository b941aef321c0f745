// Stand-in for the Discord Rich Presence client (Lachee's Unity package): the presence set is kept and logged.
using UnityEngine;

namespace Lachee.Discord
{
    [System.Serializable]
    public class Asset
    {
        public string image;
        public string tooltip;
    }

    public class Timestamp
    {
        // Seconds, as the caller hands them.
        public float time;

        public Timestamp(float time)
        {
            this.time = time;
        }
    }

    [System.Serializable]
    public class Presence
    {
        public string details;
        public string state;
        public Timestamp startTime;
        public Asset smallAsset;
        public Asset largeAsset;
    }

    public class DiscordManager : MonoBehaviour
    {
        public static DiscordManager current;

        public bool isInitialized { get; private set; }

        // For the player and tests: the presence last set while connected (a copy), or null.
        public Presence CurrentPresence { get; private set; }

        private void Awake()
        {
            current = this;
        }

        private void Start()
        {
            Initialize();
        }

        private void OnDisable()
        {
            Deinitialize();
        }

        /// <summary>
        /// Nothing connects here: the flag is set and a line logged, whereas the library's manager
        /// starts a client that talks to the running Discord app.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                return;
            }
            isInitialized = true;
            Debug.Log("Discord: connected");
        }

        public void Deinitialize()
        {
            if (!isInitialized)
            {
                return;
            }
            isInitialized = false;
            CurrentPresence = null;
            Debug.Log("Discord: disconnected, presence cleared");
        }

        public void SetPresence(Presence presence)
        {
            if (!isInitialized)
            {
                Debug.Log("Discord: not connected, presence not set");
                return;
            }
            CurrentPresence = presence == null ? null : new Presence
            {
                details = presence.details,
                state = presence.state,
                startTime = presence.startTime,
                smallAsset = presence.smallAsset,
                largeAsset = presence.largeAsset
            };
            Debug.Log("Discord: presence set: " + (presence == null ? "(none)" :
                "details=\"" + presence.details + "\" state=\"" + presence.state + "\" large=" + presence.largeAsset?.image
                + " small=" + presence.smallAsset?.image));
        }
    }
}
