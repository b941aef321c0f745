// Stand-in for the Steam client (Steamworks C# API): a local user, achievements in memory, blank avatars.
using System.Threading.Tasks;
using Steamworks.Data;
using UnityEngine;

namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;
    }

    public static class SteamClient
    {
        // The stand-in's one local user.
        private const ulong LocalUserId = 76561197960265729;

        public static bool IsValid { get; private set; }

        public static SteamId SteamId
        {
            get { return new SteamId { Value = IsValid ? LocalUserId : 0 }; }
        }

        public static void Init(uint appId)
        {
            // This stub's Init always succeeds, whereas Steamworks throws when the Steam client
            // cannot be reached.
            IsValid = true;
            Debug.Log("Steam: connected as user " + LocalUserId + " (app " + appId + ")");
        }

        public static void Shutdown()
        {
            IsValid = false;
            Debug.Log("Steam: shut down");
        }
    }

    public static class SteamFriends
    {
        public static Task<Image?> GetSmallAvatarAsync(SteamId steamid)
        {
            return Task.FromResult(BlankAvatar(32));
        }

        public static Task<Image?> GetMediumAvatarAsync(SteamId steamid)
        {
            return Task.FromResult(BlankAvatar(64));
        }

        public static Task<Image?> GetLargeAvatarAsync(SteamId steamid)
        {
            return Task.FromResult(BlankAvatar(184));
        }

        private static Image? BlankAvatar(uint size)
        {
            if (!SteamClient.IsValid)
            {
                return null;
            }
            // Avatars are blank here, every byte zero, not the user's real picture as in
            // Steamworks.
            return new Image { Width = size, Height = size, Data = new byte[size * size * 4] };
        }
    }
}
