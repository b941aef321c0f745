/*
 * Drives the keyboard panel's theming, language packs and sound packs through the API and through
 * the keyboard's own UI objects. It then checks colours, labels, the theme and language messages,
 * and the plays recorded in AudioSource.PlayLog. Part finds a child of the keyboard by name,
 * inactive ones included, and Label reads the text under one. Language and sound packs are created
 * on disk as real folders, holding a ui.json or copies of the Default pack's sounds, and are then
 * loaded through the same settings and dropdown a user would use. Because the scene is shared,
 * every test returns the settings, pack, keyboard and settings page to their starting state before
 * it ends.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WindowsInput.Native;
using XSOverlay;
using Xunit;
using static Tests.ApiClient;

namespace Tests
{
    /// <summary>
    /// Shares the scene with the other Scene tests and runs one after another with them.
    /// </summary>
    [Collection("Scene")]
    public class ThemeTests : IDisposable
    {
        readonly SceneFixture Scene;
        /// <summary>
        /// Taken from the overlay manager when each test instance is made; every Part and Label
        /// search starts from here.
        /// </summary>
        readonly GameObject Keyboard = Overlay_Manager.Instance.Keyboard;
        readonly LogRecorder Log = new LogRecorder();

        public ThemeTests(SceneFixture scene)
        {
            Scene = scene;
        }

        /// <summary>
        /// Stops the log recorder after each test.
        /// </summary>
        public void Dispose()
        {
            Log.Dispose();
        }

        // Job 15: the theme settings recompute the palette from the accent's hue (AdaptiveColor as
        // saturation, light values 1/0.93/0.84), recolour the keyboard's themed UI and push
        // UpdateTheme to Theme subscribers; a media theme set through the API is what
        // RequestThemeUpdate answers, a colour without '#' falling back to the standard tone. A
        // colour given to a button's accent colours that button.
        [Fact]
        public void ThemeSettingsRecolourUiAndPushTheme()
        {
            XSSettings settings = XSettingsManager.Instance.Settings;
            Color accent = settings.AccentColor;
            // "R" with the invariant culture writes the value so that it reads back exactly, with
            // a point as separator whatever the machine's culture.
            string adaptive = settings.AdaptiveColor.ToString("R", CultureInfo.InvariantCulture);
            string dark = settings.UseDarkTheme.ToString();
            using var client = new ApiClient(Scene, "theme-palette");
            // A second client that does not subscribe, so its UpdateTheme comes from the request
            // it sends.
            using var other = new ApiClient(Scene, "theme-request");
            client.Send("SubscribeToEvents", "[\"Theme\"]");
            // The subscription is answered with the current theme before any change.
            Assert.NotNull(client.WaitFor("UpdateTheme"));
            client.ShowKeyboard(true);
            // The settings page is opened so that its dropdown is active, because
            // GetComponentInChildren without true skips inactive objects.
            Part<Button>("SettingsButton").onClick.Invoke();

            client.SetSetting("AccentColorR", "1");
            client.SetSetting("AccentColorG", "0");
            client.SetSetting("AccentColorB", "0");
            client.SetSetting("AdaptiveColor", "0.5");
            client.SetSetting("UseDarkTheme", "false");
            // Json comes from ApiClient's static import. Red has hue 0, and a saturation of 0.5 at
            // value 1 gives (1, 0.5, 0.5), which is FF8080, once all five settings have been
            // applied.
            JObject theme = Json(client.WaitFor("UpdateTheme", 5, m => (string)Json(m)["Hi"] == "FF8080FF"));
            // The same hue and saturation at value 0.93 give (0.93, 0.465, 0.465), which is
            // ED7777; at 0.84 they give (0.84, 0.42, 0.42), which is D66B6B.
            Assert.Equal(("ED7777FF", "D66B6BFF", "FF0000FF", "FF2E00FF"), ((string)theme["Mid"], (string)theme["Dark"], (string)theme["Accent"], (string)theme["AccentBright"]));
            TMP_Text pinLabel = Part<Transform>("PinButton").GetComponentInChildren<TMP_Text>();
            Image handle = Part<Image>("Handle");
            // In the light theme the pin label turns black and the handle takes the accent.
            Assert.True(Scene.FramesUntil(() => Near(pinLabel.color, Color.black) && Near(handle.color, Color.red), 2));
            TMP_Dropdown packs = Keyboard.GetComponentInChildren<TMP_Dropdown>();
            // The dropdown's normal colour is the 0.93 tone and its highlight is the accent.
            Assert.True(Near(packs.colors.normalColor, new Color(0.93f, 0.465f, 0.465f)) && packs.colors.highlightedColor == Color.red);
            Assert.Equal(Color.red, Part<Button>("PinButton").colors.highlightedColor);
            // An explicit colour on the button's accent component replaces the accent in that
            // button's highlight.
            Part<UIAccentColor>("PinButton").SetButtonOptionalColor(Color.green);
            Assert.Equal(Color.green, Part<Button>("PinButton").colors.highlightedColor);

            // Hi with '#' is read as given, Mid without '#' falls back to the standard ED7777FF,
            // and the short form "#0F0" becomes 00FF00FF.
            other.Send("RequestSetTheme", JsonConvert.SerializeObject(new { ThemeType = 2, UseMediaTheme = true, Hi = "#102030", Mid = "405060", Accent = "#0F0" }));
            other.Send("RequestThemeUpdate");
            theme = Json(other.WaitFor("UpdateTheme"));
            Assert.Equal((2, "102030FF", "ED7777FF", "00FF00FF"), ((int)theme["ThemeType"], (string)theme["Hi"], (string)theme["Mid"], (string)theme["Accent"]));

            // The media theme goes off before the accent is restored.
            other.Send("RequestSetTheme", "{\"UseMediaTheme\":false}");
            client.SetSetting("AccentColorR", accent.r.ToString("R", CultureInfo.InvariantCulture));
            client.SetSetting("AccentColorG", accent.g.ToString("R", CultureInfo.InvariantCulture));
            client.SetSetting("AccentColorB", accent.b.ToString("R", CultureInfo.InvariantCulture));
            client.SetSetting("AdaptiveColor", adaptive);
            client.SetSetting("UseDarkTheme", dark);
            // Waiting on both the theme flag and the media flag shows that the restoring changes
            // have been applied.
            Assert.True(Scene.FramesUntil(() => settings.UseDarkTheme.ToString() == dark && !UIThemeHandler.Instance.IsUsingMediaTheme));
            // The settings button toggles the page, so this second press closes it.
            Part<Button>("SettingsButton").onClick.Invoke();
            client.ShowKeyboard(false);
        }

        // Job 16: the start loaded the en-US pack, the keyboard's labels take its strings and the API
        // lists the languages and the map; a LanguageURL folder holding a ui.json loads that pack,
        // pushes the map (English where it has no string) and the labels take it when shown again.
        [Fact]
        public void LanguagePackLoadsListsAndSwitchesToFolder()
        {
            XSSettings settings = XSettingsManager.Instance.Settings;
            (int language, string url) = (settings.Language, settings.LanguageURL);
            // The language and folder were saved just above so they can be put back at the end.
            string folder = Path.Combine(Scene.DataPath, "language-test");
            Directory.CreateDirectory(folder);
            // The pack holds a display name and a single string, so every other key must come from
            // English.
            File.WriteAllText(Path.Combine(folder, "ui.json"), "{\"DisplayName\":\"Test\",\"Pin\":\"Anheften\"}");
            using var client = new ApiClient(Scene, "theme-language");
            client.Send("RequestUpdatedLanguageList");
            // The list maps display names to pack folders; English lives under the streaming
            // assets' localization folder.
            Assert.Equal(Application.streamingAssetsPath + "/localization/en-US", (string)Json(client.WaitFor("UpdateLanguageList"))["English"]);
            client.Send("RequestUpdatedLanguageMap");
            Assert.Equal("Pin", (string)Json(client.WaitFor("UpdateLanguageMap"))["Pin"]);
            client.ShowKeyboard(true);
            // The labels are read from the first text under each button once the keyboard is
            // shown.
            Assert.True(Scene.FramesUntil(() => Label("PinButton") == "Pin" && Label("LockButton") == "Lock", 2));

            client.Send("SubscribeToEvents", "[\"LanguageMap\"]");
            Assert.NotNull(client.WaitFor("UpdateLanguageMap"));
            // The command name is built with nameof from the namespace, and the third argument
            // carries the LanguageURL folder.
            client.Send($"Set{nameof(XSOverlay)}SystemSetting", "{\"internalName\":\"Language\",\"value\":\"1\"}", folder);
            JObject map = Json(client.WaitFor("UpdateLanguageMap"));
            // Pin comes from the pack, while Lock falls back to English.
            Assert.Equal(("Anheften", "Lock"), ((string)map["Pin"], (string)map["Lock"]));
            // The keyboard is hidden and shown again so that its labels take the new pack.
            client.ShowKeyboard(false);
            client.ShowKeyboard(true);
            Assert.True(Scene.FramesUntil(() => Label("PinButton") == "Anheften" && Label("LockButton") == "Lock", 2));

            client.Send($"Set{nameof(XSOverlay)}SystemSetting", $"{{\"internalName\":\"Language\",\"value\":\"{language}\"}}", url);
            // The wait ends when the loader's dictionary holds English again.
            Assert.True(Scene.FramesUntil(() => LocalizationLoader.Instance.LocalizedDictionary["Pin"] == "Pin"));
            client.ShowKeyboard(false);
        }

        // A change of language relabels the shown keyboard; back to the built-in language
        // (no LanguageURL) it shows English again and subscribers get the English map.
        [Fact]
        public void LanguageChangeRelabelsShownPanelsAndPushesBuiltInMap()
        {
            int language = XSettingsManager.Instance.Settings.Language;
            string folder = Path.Combine(Scene.DataPath, "language-relabel");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ui.json"), "{\"DisplayName\":\"Test\",\"Pin\":\"Anheften\"}");
            using var client = new ApiClient(Scene, "theme-relabel");
            // Shown before the change, so the relabelling must reach a panel that is already
            // visible.
            client.ShowKeyboard(true);
            client.Send("SubscribeToEvents", "[\"LanguageMap\"]");
            Assert.NotNull(client.WaitFor("UpdateLanguageMap"));
            client.Send($"Set{nameof(XSOverlay)}SystemSetting", "{\"internalName\":\"Language\",\"value\":\"1\"}", folder);
            Assert.True(Scene.FramesUntil(() => Label("PinButton") == "Anheften", 3));

            client.Send($"Set{nameof(XSOverlay)}SystemSetting", $"{{\"internalName\":\"Language\",\"value\":\"{language}\"}}", "");
            // The map pushed for the built-in language carries English strings.
            Assert.NotNull(client.WaitFor("UpdateLanguageMap", 3, m => (string)Json(m)["Pin"] == "Pin"));
            Assert.True(Scene.FramesUntil(() => Label("PinButton") == "Pin", 3));
            client.ShowKeyboard(false);
        }

        // Job 17: the saved pack (Default) loaded at start; the packs are listed by name, so that a
        // saved index names the same pack at the next start; choosing a pack in the keyboard
        // settings' dropdown loads it and plays its sample on the button audio source; API
        // PlayAudio plays a file on a pooled source, and a missing file logs the request's error.
        [Fact]
        public void SoundPacksLoadAndPlayAndApiPlaysFiles()
        {
            PluginManager plugins = PluginManager.pluginInstance;
            // The log from the program's start must show the Default pack loaded.
            Assert.Contains("Loaded keyboard sound pack: Default", SceneFixture.StartLog());
            // Every clip of the loaded pack is present.
            Assert.All(plugins.KeyboardSounds, Assert.NotNull);
            AddPack("Classic");
            // The program lists the pack folders when it starts; its own refresh lists the new one.
            plugins.RefreshSoundPacks();
            // Created after the refresh so that the dropdown built for the keyboard lists the new
            // pack.
            using var client = new ApiClient(Scene, "theme-audio");
            client.ShowKeyboard(true);
            Part<Button>("SettingsButton").onClick.Invoke();
            TMP_Dropdown list = Keyboard.GetComponentInChildren<TMP_Dropdown>();
            // Options follow the ordinal order of the pack names: with Classic and Default, index
            // 0 is Classic and index 1 is Default.
            Assert.Equal(plugins.KeyboardSoundPacksNames.OrderBy(n => n, StringComparer.Ordinal), list.options.Select(o => o.text));

            // The one not shown is chosen, then Default again.
            string chosen = list.options[1 - list.value].text;
            // Plays from before this time are left out of the checks.
            float since = Time.time;
            // 1 - value picks the other of the first two options: index 1 gives 0, and index 0
            // gives 1.
            list.value = 1 - list.value;
            Assert.True(Scene.FramesUntil(() => Log.Any(l => l.Contains("Loaded keyboard sound pack: " + chosen)), 2));
            // The pack's first clip must be played one-shot on the button audio source as the
            // pack's sample.
            Assert.Contains(AudioSource.PlayLog, r => r.Time >= since && r.OneShot && r.Source == SoundPackLoader.SPL_Instance.GlobalButtonAudioSource && r.Clip == plugins.KeyboardSounds[0]);
            // The choice is saved by name.
            Assert.Equal(chosen, XSettingsManager.Instance.Settings.KeyboardSoundpackName);
            list.value = Array.IndexOf(plugins.KeyboardSoundPacksNames, "Default");
            // The wait also needs every Default clip loaded, so later tests start with a full
            // pack.
            Assert.True(Scene.FramesUntil(() => XSettingsManager.Instance.Settings.KeyboardSoundpackName == "Default" && plugins.KeyboardSounds.All(c => c != null), 2));
            Part<Button>("SettingsButton").onClick.Invoke();
            client.ShowKeyboard(false);

            string file = Path.Combine(Scene.DataPath, "made.ogg");
            // Overwrites any copy left by an earlier run; the clip is then looked up by the file
            // name without its extension.
            File.Copy(Path.Combine(plugins.DefaultKeyboardSoundPackPath, "enter.ogg"), file, true);
            client.Send("PlayAudio", JsonConvert.SerializeObject(new { audioPath = file, volume = 0.4f, spatial = true, minDistance = 2f, maxDistance = 9f, spatialPosition = new[] { 1f, 2f, 3f } }));
            AudioSource.PlayRecord play = null;
            Assert.True(Scene.FramesUntil(() => (play = AudioSource.PlayLog.LastOrDefault(r => r.Clip.name == "made")) != null, 2));
            Assert.StartsWith("PooledAudioSource_", play.Source.name);
            // Spatial playback sets spatialBlend to 1, while the volume and maximum distance are
            // taken as sent.
            Assert.Equal((0.4f, 1f, 9f), (play.Volume, play.Source.spatialBlend, play.Source.maxDistance));
            Assert.Equal(new Vector3(1f, 2f, 3f), play.Source.transform.position);
            client.Send("PlayAudio", JsonConvert.SerializeObject(new { audioPath = file + ".missing", volume = 1f }));
            // A missing file ends with the request's "Cannot connect to destination host" error in
            // the log.
            Assert.True(Scene.FramesUntil(() => Log.Any(l => l.Contains("Cannot connect to destination host")), 2));
        }

        // Job 17: with typing sounds on, a key plays its sound from the pack (Back, Space and Return
        // their own, any other the tap) at the pack's volume with a pitch in its range; off, none.
        [Fact]
        public void TypingPlaysThePackKeySoundsWhenOn()
        {
            PluginManager plugins = PluginManager.pluginInstance;
            string pack = AddPack("Soft");
            // A pitch range of 0.8 to 1.2 and a volume of 0.5, checked against every play below.
            File.WriteAllText(Path.Combine(pack, "soundpackSettings.json"), "{\"settings\":[{\"maximumPitchRange\":1.2,\"minimumPitchRange\":0.8,\"volume\":0.5}]}");
            plugins.RefreshSoundPacks();
            using var client = new ApiClient(Scene, "theme-typing");
            client.ShowKeyboard(true);
            Part<Button>("SettingsButton").onClick.Invoke();
            TMP_Dropdown list = Keyboard.GetComponentInChildren<TMP_Dropdown>();
            list.value = Array.IndexOf(plugins.KeyboardSoundPacksNames, "Soft");
            Assert.True(Scene.FramesUntil(() => Log.Any(l => l.Contains("Loaded keyboard sound pack: Soft")), 2));
            // The settings page is closed again before typing, and two frames pass first.
            Part<Button>("SettingsButton").onClick.Invoke();
            Scene.Frames(2);

            float since = Time.time;
            var keys = new[] { VirtualKeyCode.VK_A, VirtualKeyCode.BACK, VirtualKeyCode.SPACE, VirtualKeyCode.RETURN };
            foreach (VirtualKeyCode code in keys)
            {
                // Picks the key whose key list is exactly this one code, so combination keys are
                // passed over, and clicks it as a user would.
                Keyboard.GetComponentsInChildren<KeyboardKey>().First(k => k.Key.SequenceEqual(new[] { code })).GetComponent<Button>().onClick.Invoke();
                Scene.Frames(1);
            }
            // With typing sounds off, a fifth click on A must add no play, because the expected
            // list below has only four entries.
            XSettingsManager.Instance.Settings.KeyboardTypingSounds = false;
            Keyboard.GetComponentsInChildren<KeyboardKey>().First(k => k.Key.SequenceEqual(keys.Take(1))).GetComponent<Button>().onClick.Invoke();
            Scene.Frames(1);
            XSettingsManager.Instance.Settings.KeyboardTypingSounds = true;
            // Only plays on the button source since the start time count.
            var plays = AudioSource.PlayLog.Where(r => r.Time >= since && r.Source == SoundPackLoader.SPL_Instance.GlobalButtonAudioSource).ToList();
            // A plays the generic tap, and the other three keys have their own clips, in click
            // order.
            Assert.Equal(new[] { "tap", "backspace", "spacebar", "enter" }, plays.Select(r => r.Clip.name));
            Assert.All(plays, r => Assert.Equal(0.5f, r.Volume));
            Assert.All(plays, r => Assert.InRange(r.Pitch, 0.8f, 1.2f));

            Part<Button>("SettingsButton").onClick.Invoke();
            // The page is opened again to reach the dropdown and put Default back.
            list.value = Array.IndexOf(plugins.KeyboardSoundPacksNames, "Default");
            Assert.True(Scene.FramesUntil(() => XSettingsManager.Instance.Settings.KeyboardSoundpackName == "Default" && plugins.KeyboardSounds.All(c => c != null), 2));
            Part<Button>("SettingsButton").onClick.Invoke();
            client.ShowKeyboard(false);
        }

        // A looping image sequence shows each of its sprites in turn; a scrolling label whose object
        // is turned off mid-scroll scrolls again once turned back on.
        [Fact]
        public void ImageSequenceLoopsAllSpritesAndScrollResumes()
        {
            GameObject pieces = new GameObject("ThemeTestsPieces");
            Image image = pieces.AddComponent<Image>();
            Sprite[] sprites = Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f))).ToArray();
            // The private Images field is set through reflection to three blank sprites.
            Set(pieces.AddComponent<ImageSequencePlayer>(), "Images", sprites);
            // Written out in full because System.Collections.Generic is not imported here.
            var shown = new System.Collections.Generic.List<Sprite>();
            for (int i = 0; i < 12; i++)
            {
                // Twelve frames of 0.1 s each, 1.2 s in all. A sprite is recorded only when it
                // differs from the last one recorded.
                EngineLoop.Frame(0.1f);
                if (image.sprite != null && (shown.Count == 0 || shown[^1] != image.sprite)) shown.Add(image.sprite);
            }
            // The first six changes must be the three sprites twice, in order, which shows that
            // the sequence wraps back to the first.
            Assert.Equal(sprites.Concat(sprites), shown.Take(6));

            GameObject view = new GameObject("ThemeTestsScroll", typeof(RectTransform));
            ((RectTransform)view.transform).sizeDelta = new Vector2(100, 20);
            // A viewport 100 wide over content 300 wide gives room to scroll horizontally,
            // starting from the left.
            ScrollRect scroll = view.AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)view.transform;
            scroll.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
            scroll.content.SetParent(view.transform, false);
            scroll.content.sizeDelta = new Vector2(300, 20);
            scroll.horizontalNormalizedPosition = 0f;
            GameObject label = new GameObject("ThemeTestsScrollLabel");
            // The label's private _ScrollRect field is pointed at this view.
            Set(label.AddComponent<ScrollTextLoop>(), "_ScrollRect", scroll);
            Scene.Frames(30);
            label.SetActive(false);
            Scene.Frames(300);
            label.SetActive(true);
            // After 300 frames switched off, the position is read just after turning back on, and
            // it must move by more than 0.1 within the wait.
            float stopped = scroll.horizontalNormalizedPosition;
            Assert.True(Scene.FramesUntil(() => Mathf.Abs(scroll.horizontalNormalizedPosition - stopped) > 0.1f, 2));
            // The three test objects are removed from the scene.
            UnityEngine.Object.Destroy(pieces);
            UnityEngine.Object.Destroy(view);
            UnityEngine.Object.Destroy(label);
        }

        static void Set(object target, string field, object value)
        {
            // Sets a private instance field by name. For a missing name GetField returns null and
            // SetValue throws.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }

        // A pack folder with copies of the Default pack's sounds.
        static string AddPack(string name)
        {
            PluginManager plugins = PluginManager.pluginInstance;
            string pack = Path.Combine(plugins.KeyboardSoundPacksPath, name);
            Directory.CreateDirectory(pack);
            // Copies every sound file name of the Default pack into a folder with the pack's name
            // under the packs path, overwriting earlier copies, and returns that folder.
            foreach (string sound in plugins.KeyboardSoundNames)
            {
                File.Copy(Path.Combine(plugins.DefaultKeyboardSoundPackPath, sound), Path.Combine(pack, sound), true);
            }
            return pack;
        }

        string Label(string button)
        {
            // The first text under the named part, which for a button is its label.
            return Part<Transform>(button).GetComponentInChildren<TMP_Text>().text;
        }

        T Part<T>(string name)
        {
            // Inactive children are searched too. First throws when no part has the name, and
            // GetComponent gives null when the part lacks a T.
            return Keyboard.GetComponentsInChildren<Transform>(true).First(t => t.name == name).GetComponent<T>();
        }

        static bool Near(Color a, Color b)
        {
            // Compares red, green and blue within 0.01 and leaves alpha out.
            return Mathf.Abs(a.r - b.r) < 0.01f && Mathf.Abs(a.g - b.g) < 0.01f && Mathf.Abs(a.b - b.b) < 0.01f;
        }
    }
}
