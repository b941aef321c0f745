// Stand-in for the Mixpanel analytics client: events are logged and kept, nothing is sent.
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Mixpanel
{
    public enum MixpanelIpAddressHandling
    {
        None
    }

    public class MixpanelConfig
    {
        public static MixpanelConfig Global { get; } = new MixpanelConfig();

        public MixpanelIpAddressHandling? IpAddressHandling { get; set; }
    }

    public class MixpanelClient
    {
        // For the player and tests: every event tracked, as (name, properties JSON), oldest first.
        public static readonly List<KeyValuePair<string, string>> Tracked = new List<KeyValuePair<string, string>>();

        private readonly string token;

        public MixpanelClient(string token)
        {
            this.token = token;
        }

        public Task<bool> TrackAsync(string @event, object properties)
        {
            string json = JsonConvert.SerializeObject(properties);
            lock (Tracked)
            {
                Tracked.Add(new KeyValuePair<string, string>(@event, json));
            }
            Debug.Log("Mixpanel (not sent, token " + token + "): " + @event + " " + json);
            return Task.FromResult(false);
        }
    }
}
