/*
 * Loads a flat key-to-string map from a ui.json file and tells the UI to refresh its text. The
 * file comes either from a folder path set in the settings or from a folder named after the
 * operating system's UI culture under the streaming assets localization folder, with en-US as the
 * fallback. Awake publishes the instance, Start reads the culture and lists the locale folders,
 * and Update loads once on the first frame that has no pack loaded. After loading it raises the
 * language-map event and then the static TextNeedsToBeLocalized event. Two helpers return JSON for
 * a language picker and for an en-US map merged with the settings pack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace XSOverlay
{
    public class LocalizationLoader : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake, so other components can use it from their Start or Update onward; if
        /// several loaders exist, the last one to wake wins.
        /// </summary>
        public static LocalizationLoader Instance;
        /// <summary>
        /// Stays null until Start runs, and the culture branch of Update waits on that before it
        /// builds any file path.
        /// </summary>
        CultureInfo ci;

        [SerializeField] // Editor Serialization
        string Language;
        /// <summary>
        /// Once true, Update stops loading; nothing in this class sets it back to false, so loading
        /// a different language requires clearing it from outside.
        /// </summary>
        public bool LanguagePackLoaded = false;
        string PathToLocaleFolder;

        public Dictionary<string, string> LocalizedDictionary;
        /// <summary>
        /// Assigned only when a non-English pack file is actually found; when the loader falls back
        /// to en-US this keeps its previous value, which is null on the first load.
        /// </summary>
        public Dictionary<string, string> LocalizedFallbackEnglish;
        /// <summary>
        /// When non-empty, it replaces the detected culture as the folder name and also turns off
        /// the settings-path branch in Update.
        /// </summary>
        public string DebugLanguageAbbreviation;

        /// <summary>
        /// Full paths of every subdirectory of the localization folder, captured once in Start.
        /// </summary>
        public string[] LocalizationFiles;


        /// <summary>
        /// LocalizedText components add their GameObject here in OnEnable and remove it in
        /// OnDisable.
        /// </summary>
        public List<GameObject> LocalizedTexts;

        /// <summary>
        /// Maps each display name to its folder path; it is rebuilt from scratch on every call to
        /// FetchUpdatedLocalizationList.
        /// </summary>
        public Dictionary<string, string> Languages;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // Get System Language
            ci = CultureInfo.InstalledUICulture;
            XSTools.log("Detected System Language: " + ci.Name);
            // The culture name doubles as the folder name, so "en-US" looks for
            // localization/en-US/ui.json.
            Language = ci.Name;

            FixLanguageName();

            // PathToLocaleFolder ends with a slash, so later code joins a folder name directly,
            // e.g. ".../localization/" + "ko" + "/ui.json".
            PathToLocaleFolder = Application.streamingAssetsPath + "/localization/";
            // Directory.GetDirectories throws if the localization folder does not exist.
            LocalizationFiles = Directory.GetDirectories(PathToLocaleFolder);
            foreach (string f in LocalizationFiles)
            {
                XSTools.log("Found Localization Directory: " + f);
            }
        }

        void Update()
        {
            // If using external language material and our file path is not empty
            if (!string.IsNullOrEmpty(XSettingsManager.Instance.Settings.LanguageURL) && string.IsNullOrEmpty(DebugLanguageAbbreviation))
            {
                // Loads at most once; later frames skip this until LanguagePackLoaded is cleared.
                if (!LanguagePackLoaded)
                {
                    LoadSettingsPack();
                }
            }
            else
            {
                // Allows us to manually change language for debug purposes.
                if (!string.IsNullOrEmpty(DebugLanguageAbbreviation))
                {
                    Language = DebugLanguageAbbreviation;
                }
                // The ci check means this branch cannot run before Start has set the culture and
                // the folder path.
                if (ci != null && !LanguagePackLoaded)
                {
                    // If language file exists in same folder as overlay (can cause problems with people erroneously trying to override the language)
                    string LangFile = PathToLocaleFolder + Language + "/ui.json";
                    if (File.Exists(LangFile))
                    {
                        XSTools.log("Attempting to load localization from file: " + LangFile);
                        LocalizedDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(LangFile));
                        // English is loaded next to the chosen language so that LocalizedText can
                        // use it for keys the language file lacks.
                        LocalizedFallbackEnglish = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PathToLocaleFolder + "en-US/ui.json"));
                    }
                    else
                    {
                        // A missing culture folder makes en-US the primary map, e.g. a "fr-CA"
                        // system with no fr-CA folder shows English.
                        LocalizedDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PathToLocaleFolder + "en-US/ui.json"));
                    }
                    LanguagePackLoaded = true;
                    // The map event fires before the text event, so listeners of the map event see
                    // the new dictionary first.
                    XSOEventSystem.Current.EventLanguageMapUpdated();
                    FireTextSetEvent();
                }
            }
        }

        private void FixLanguageName()
        {
            // The comparison ignores case, so "ko-KR" and "KO-kr" both become "ko"; every other
            // culture name passes through unchanged.
            if (Language.ToLower() == "ko-kr")
            {
                Language = "ko";
            }
        }

        /// <summary>
        /// Each enabled LocalizedText reacts by clearing its done flag after a one-second delay, so
        /// its next Update reapplies the text.
        /// </summary>
        public void FireTextSetEvent()
        {
            TextNeedsToBeLocalized();
        }

        public string FetchUpdatedLocalizationList()
        {
            // Returns null when no folders were found; otherwise it returns a JSON object of
            // display name to folder path.
            if (LocalizationFiles.Length == 0)
            {
                return null;
            }

            Languages = new Dictionary<string, string>();
            foreach (string LocaleFolder in LocalizationFiles)
            {
                // Ignore Unity meta files
                if (LocaleFolder.Contains(".meta"))
                    continue;

                string LocaleDisplayName = GetLanguageNameFromFile(LocaleFolder);
                // Folders whose ui.json has no DisplayName entry are left out of the list.
                if (!String.IsNullOrEmpty(LocaleDisplayName))
                {
                    // When two folders share a display name, the later one is listed under its
                    // folder name instead. For example, if en-US and en-GB both say "English", the
                    // second becomes "en-GB". If that name is also taken, Add throws.
                    if (Languages.ContainsKey(LocaleDisplayName))
                    {
                        string LocaleNameByFolder = Path.GetFileNameWithoutExtension(LocaleFolder);
                        XSTools.log("[LOCALIZATION] Language Display Name Incorrect " + LocaleDisplayName + " => " + LocaleNameByFolder + ", falling back to folder name.");
                        LocaleDisplayName = LocaleNameByFolder;
                    }

                    Languages.Add(LocaleDisplayName, LocaleFolder);
                }
            }

            return JsonConvert.SerializeObject(Languages);
        }

        private string GetLanguageNameFromFile(string file)
        {
            string DISPLAY_NAME_KEY = "DisplayName";
            // Reads the folder's ui.json, and a missing or malformed file throws rather than
            // returning null.
            Dictionary<string, string> languageDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file + "/ui.json"));

            if (languageDictionary.ContainsKey(DISPLAY_NAME_KEY))
            {
                return languageDictionary[DISPLAY_NAME_KEY];
            }

            return null;
        }

        /// <summary>
        /// The result's keys come only from en-US, and the values come from the settings pack where
        /// it has them. With en-US {A:"Yes", B:"No"} and a pack {A:"Ja", C:"x"}, the result is
        /// {A:"Ja", B:"No"}. Key C is dropped.
        /// </summary>
        public string GetCombinedLocalizationDictionary()
        {
            Dictionary<string, string> enUSLocalizationDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PathToLocaleFolder + "en-US/ui.json"));
            if (!string.IsNullOrEmpty(XSettingsManager.Instance.Settings.LanguageURL))
            {
                // Unlike LoadSettingsPack, this does not check that the file exists, so a wrong
                // LanguageURL throws here.
                Dictionary<string, string> languageSettingsLocalizationDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(XSettingsManager.Instance.Settings.LanguageURL + "/ui.json"));
                Dictionary<string, string> combinedDictionary = new Dictionary<string, string>();

                foreach (var item in enUSLocalizationDictionary) {
                    combinedDictionary[item.Key] = !languageSettingsLocalizationDictionary.ContainsKey(item.Key) ? item.Value : languageSettingsLocalizationDictionary[item.Key];
                }

                return JsonConvert.SerializeObject(combinedDictionary);
            }

            return JsonConvert.SerializeObject(enUSLocalizationDictionary);
        }

        public void LoadSettingsPack()
        {
            // LanguageURL is treated as a folder path, and ui.json is appended to it.
            if (File.Exists(XSettingsManager.Instance.Settings.LanguageURL + "/ui.json"))
            {
                LocalizedDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(XSettingsManager.Instance.Settings.LanguageURL + "/ui.json"));
                LocalizedFallbackEnglish = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PathToLocaleFolder + "en-US/ui.json"));
                XSTools.log("Loaded Language from file: " + XSettingsManager.Instance.Settings.LanguageURL);
            }
            else
            {
                // A missing pack file leaves the English map as primary, and
                // LocalizedFallbackEnglish keeps whatever it held before.
                LocalizedDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(PathToLocaleFolder + "en-US/ui.json"));
            }
            LanguagePackLoaded = true;
            XSOEventSystem.Current.EventLanguageMapUpdated();
            FireTextSetEvent();
        }

        //Due to some weird Object Lifetime and Singleton timing thing this needs to be done when the Text is being set, Not when it is being instantiated
        //Only an issue on Scene Transition when there are more than 2 text scenes.
        public static event Action TextNeedsToBeLocalized = delegate { };

    }
}
