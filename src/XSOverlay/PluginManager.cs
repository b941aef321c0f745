using System.Collections.Generic;
using UnityEngine;
using XSOverlay;
using System.IO;

/// <summary>
/// This is the standardized container for assets that a user should be able to edit or redact.
/// This is to be used for ALL dynamically loaded assets
/// </summary>
namespace XSOverlay
{
    /// <summary>
    /// Works out the plugin folders under StreamingAssets and lists the available keyboard sound
    /// packs.
    /// </summary>
    public class PluginManager : MonoBehaviour
    {
        public static PluginManager pluginInstance;

        //Sounds
        public List<string> KeyboardSoundNames = new List<string>() { "tap.ogg", "backspace.ogg", "spacebar.ogg", "enter.ogg" };

        public string[] KeyboardSoundPacksPaths;
        public string[] KeyboardSoundPacksNames;
        public string DefaultKeyboardSoundPackPath;
        public string ApplicationPluginPath;
        public string ExternalApplicationPath;
        public string KeyboardSoundPacksPath;

        public string pathToLoadPackFrom;

        public AudioClip[] KeyboardSounds;

        public static bool KeyboardSoundpackAlreadyLoaded = false;


        private void Awake()
        {
            pluginInstance = this;

            ApplicationPluginPath = Application.streamingAssetsPath + "/Plugins";

            ExternalApplicationPath = ApplicationPluginPath + "/ExternalApplications";
            KeyboardSoundPacksPath = ApplicationPluginPath + "/KeyboardSounds";
            DefaultKeyboardSoundPackPath = KeyboardSoundPacksPath + "/Default";
            // Directory.GetDirectories throws if the KeyboardSounds folder is missing, and Awake
            // stops there.
            KeyboardSoundPacksPaths = Directory.GetDirectories(KeyboardSoundPacksPath);

            RefreshSoundPacks();
        }


        public void RefreshSoundPacks()
        {
            // Sorted, so that the saved pack index names the same folder from start to start.
            KeyboardSoundPacksPaths = Directory.GetDirectories(KeyboardSoundPacksPath);
            System.Array.Sort(KeyboardSoundPacksPaths, System.StringComparer.Ordinal);

            // Reallocating discards any clips already loaded, so a refresh leaves every slot null
            // until sounds are loaded again.
            KeyboardSounds = new AudioClip[KeyboardSoundNames.Count];
            KeyboardSoundPacksNames = new string[KeyboardSoundPacksPaths.Length];

            for (int i = 0; i < KeyboardSoundPacksNames.Length; i++)
            {
                // Splits on both separators, as a returned path may use '\' before the pack folder.
                var pathParts = KeyboardSoundPacksPaths[i].Split('/', '\\');
                KeyboardSoundPacksNames[i] = pathParts[pathParts.Length - 1];
            }
        }

    }
}
