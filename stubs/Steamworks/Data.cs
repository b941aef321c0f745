// Stand-in for the Steam client (Steamworks C# API): image and achievement data types.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks.Data
{
    public struct Image
    {
        public uint Width;
        public uint Height;
        // RGBA, four bytes a pixel, row by row.
        public byte[] Data;
    }

    public struct Achievement
    {
        private static readonly HashSet<string> unlocked = new HashSet<string>();

        public string Identifier { get; }

        public Achievement(string name)
        {
            Identifier = name;
        }

        public bool State
        {
            get
            {
                lock (unlocked)
                {
                    return unlocked.Contains(Identifier);
                }
            }
        }

        public bool Trigger(bool apply = true)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }
            lock (unlocked)
            {
                unlocked.Add(Identifier);
            }
            Debug.Log("Steam: achievement " + Identifier + " unlocked");
            return true;
        }

        // For the player and tests: forget every unlock.
        public static void ResetAll()
        {
            lock (unlocked)
            {
                unlocked.Clear();
            }
        }
    }
}
