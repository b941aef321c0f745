/*
 * Loads keyboard sound packs and plays typing sounds from them. A pack is a directory taken from
 * lists in PluginManager, and it may hold a soundpackSettings.json that sets volume and pitch
 * range. One Ogg Vorbis clip per entry in KeyboardSoundNames is loaded into KeyboardSounds in
 * PluginManager, and PlayKeySound reads from there on each keyboard event. Enable fills a dropdown
 * whose selection loads that pack and plays a sample; every load by index writes the index and
 * name back to the user settings. PluginManager.pathToLoadPackFrom carries the chosen directory
 * from LoadKeyboardSoundPack to the loading coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using WindowsInput.Native;


namespace XSOverlay
{
    /// <summary>
    /// This class handles loading soundpacks the app is packaged with and from a direct filepath. 
    /// </summary>
    public class SoundPackLoader : MonoBehaviour
    {
        public static SoundPackLoader SPL_Instance;

        [SerializeField] private TMP_Dropdown PackDropdownList;
        public AudioSource GlobalButtonAudioSource;

        public Toggle SoundToggle;

        private string PathToSoundpackSettings;
        /// <summary>
        /// Set only by the dropdown listener, so the load at Start is silent; once set, it stays
        /// true.
        /// </summary>
        private bool PlaySampleOnLoad;

        [System.Serializable]
        public class Settings//soundpackSettings.json file structure
        {
            public float maximumPitchRange;
            public float minimumPitchRange;
            public float volume;
        }
        /// <summary>
        /// Top-level shape of soundpackSettings.json: a settings array, of which only the first
        /// entry is read.
        /// </summary>
        public class SettingContainer
        {
            public Settings[] settings;
        }
        //Instances of the classes 
        public SettingContainer settingContainer;
        /// <summary>
        /// Active pack values used by PlayKeySound; rewritten on every pack load.
        /// </summary>
        public Settings settings;

        private void Awake()
        {
            if (SPL_Instance == null)
            {
                SPL_Instance = this;
            }
            else if (SPL_Instance != this)
            {
                // Only this component is removed; its GameObject stays.
                Destroy(this);
            }
        }

        private void Start()
        {
            // Restores the pack saved in the user settings.
            CallLoadSoundPack(XSettingsManager.Instance.Settings.KeyboardSoundpackIndex);
        }

        private void OnEnable()
        {
            // Typing sounds are heard only while this component is enabled.
            XSOEventSystem.OnKeyboardEvent += PlayKeySound;
        }

        private void OnDisable()
        {
            XSOEventSystem.OnKeyboardEvent -= PlayKeySound;
        }

        // A virtual key's sound from the loaded pack, at the pack's volume and a pitch in its range.
        // A sticky key let go by the next key (DoNotModifyStickyKeys) is no key-down.
        private void PlayKeySound(KeyboardKey.VirtualKeyEventData keyEventData)
        {
            if (!XSettingsManager.Instance.Settings.KeyboardTypingSounds || keyEventData.DoNotModifyStickyKeys) return;
            // Slot 1 is Backspace, slot 2 is Space, slot 3 is Return and slot 0 is any other key.
            // The tests run in that order, so a key list holding both BACK and SPACE plays slot 1.
            int sound = keyEventData.KeyCode.Contains(VirtualKeyCode.BACK) ? 1 : keyEventData.KeyCode.Contains(VirtualKeyCode.SPACE) ? 2 : keyEventData.KeyCode.Contains(VirtualKeyCode.RETURN) ? 3 : 0;
            // Random.Range on floats includes both ends, so a range of 1 to 1 always gives normal
            // pitch.
            GlobalButtonAudioSource.pitch = Random.Range(settings.minimumPitchRange, settings.maximumPitchRange);
            GlobalButtonAudioSource.PlayOneShot(PluginManager.pluginInstance.KeyboardSounds[sound], settings.volume);
        }

        public void Enable()
        {
            PopulateDropdownOpts();
            PackDropdownList.onValueChanged.AddListener(delegate (int value) { PlaySampleOnLoad = true; CallLoadSoundPack(value); });
            // Assigning a different value raises onValueChanged, so the listener above loads that
            // pack and plays its sample.
            if (PackDropdownList.value != XSettingsManager.Instance.Settings.KeyboardSoundpackIndex)
            {
                PackDropdownList.value = XSettingsManager.Instance.Settings.KeyboardSoundpackIndex;
            }
        }

        public void Disable()
        {
            ClearDropdownOpts();
            // Dropping the listener keeps a later Enable from adding a second one.
            PackDropdownList.onValueChanged.RemoveAllListeners();
        }

        private void PopulateDropdownOpts()
        {
            for (int i = 0; i < PluginManager.pluginInstance.KeyboardSoundPacksPaths.Length; i++)
            {
                CreateOpt(i);
            }
        }

        private void ClearDropdownOpts()
        {
            // Emptied so the next Enable does not append the names twice.
            PackDropdownList.options.Clear();
        }

        public void CallLoadSoundPackFromSettings(string path)
        {
            StartCoroutine(LoadAudioFilesFromDirectPath(path));
            // The coroutine runs only up to its first request here, so the settings file is parsed
            // before any clip arrives.
            LoadParseKeyboardSoundpackSettings(path);
        }

        private void CreateOpt(int i)
        {
            // Names and paths share indices in PluginManager.
            string optName = PluginManager.pluginInstance.KeyboardSoundPacksNames[i];
            TMP_Dropdown.OptionData optData = new TMP_Dropdown.OptionData(optName);
            PackDropdownList.options.Add(optData);
        }

        private void CallLoadSoundPack(int index)
        {
            XSTools.log("Attempting to load Sound pack with Index of: " + index);
            LoadKeyboardSoundPack(index);
        }

        private void LoadKeyboardSoundPack(int index)
        {
            // The trailing slash is needed because clip file names are appended directly to this
            // path.
            PluginManager.pluginInstance.pathToLoadPackFrom = PluginManager.pluginInstance.KeyboardSoundPacksPaths[index] + "/";
            LoadParseKeyboardSoundpackSettings(PluginManager.pluginInstance.pathToLoadPackFrom);
            StartCoroutine(LoadAudioFile(index));
        }

        private void LoadParseKeyboardSoundpackSettings(string packPath)
        {
            XSTools.log(packPath + "soundpackSettings.json");
            //check if the path directory contains a soundpackSettings.json file
            if (System.IO.File.Exists(packPath + "soundpackSettings.json"))
            {
                //loads the settings from the soundpackSettings file 
                settingContainer = JsonUtility.FromJson<SettingContainer>(System.IO.File.ReadAllText(packPath + "soundpackSettings.json"));
                //copies volume and pitch range of the first entry into the current settings
                settings.volume = settingContainer.settings[0].volume;
                settings.minimumPitchRange = settingContainer.settings[0].minimumPitchRange;
                settings.maximumPitchRange = settingContainer.settings[0].maximumPitchRange;

            }
            else
            {
                // Without a settings file the pack plays at full volume and unchanged pitch.
                settings.volume = 1;
                settings.minimumPitchRange = 1;
                settings.maximumPitchRange = 1;
            }
        }

        //Loads the sound pack at the given index from the plugin manager's "pathToLoadPackFrom" and remembers it in the settings.
        private IEnumerator LoadAudioFile(int packIndex)
        {
            // Index and name are saved before any clip loads, so they are kept even if a later
            // request fails.
            XSettingsManager.Instance.Settings.KeyboardSoundpackIndex = packIndex;
            XSettingsManager.Instance.Settings.KeyboardSoundpackName = PluginManager.pluginInstance.KeyboardSoundPacksNames[packIndex];
            for (int i = 0; i < PluginManager.pluginInstance.KeyboardSounds.Length; i++)
            {
                // Clips load one at a time, each request finishing before the next starts.
                using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(PluginManager.pluginInstance.pathToLoadPackFrom + PluginManager.pluginInstance.KeyboardSoundNames[i], AudioType.OGGVORBIS))
                {
                    yield return www.SendWebRequest();
                    if (www.isNetworkError || www.isHttpError)
                    {
                        XSTools.log(www.error);
                        // A failed request stops the loop. Slots before it hold the new pack's
                        // clips, and the rest keep whatever they held before.
                        yield break;
                    }

                    if (www.isDone)
                    {
                        PluginManager.pluginInstance.KeyboardSounds[i] = DownloadHandlerAudioClip.GetContent(www);
                    }
                }
            }
            XSTools.log("<b>[XSOVR PLUGIN MANAGER]</b> Loaded keyboard sound pack: " + PluginManager.pluginInstance.KeyboardSoundPacksNames[packIndex]);
            // The sample plays only after every clip has loaded.
            if (PlaySampleOnLoad) PlaySampleAudio();
        }

        private void PlaySampleAudio()
        {
            // Slot 0 is the sound for ordinary keys.
            GlobalButtonAudioSource.PlayOneShot(PluginManager.pluginInstance.KeyboardSounds[0]);
        }

        //loads the keyboard sounds from the given directory path
        private IEnumerator LoadAudioFilesFromDirectPath(string path)
        {
            for (int i = 0; i < PluginManager.pluginInstance.KeyboardSounds.Length; i++)
            {
                // path must end with a separator, since file names are appended without one.
                using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(path + PluginManager.pluginInstance.KeyboardSoundNames[i], AudioType.OGGVORBIS))
                {
                    yield return www.SendWebRequest();
                    if (www.isNetworkError || www.isHttpError)
                    {
                        XSTools.log(www.error);
                        yield break;
                    }

                    if (www.isDone)
                    {
                        PluginManager.pluginInstance.KeyboardSounds[i] = DownloadHandlerAudioClip.GetContent(www);
                    }
                }
            }
            XSTools.log("<b>[XSOVR PLUGIN MANAGER]</b> Loaded previous keyboard soundpack");
        }
    }
}
