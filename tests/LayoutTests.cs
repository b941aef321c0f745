/*
 * xUnit tests of saving, listing, loading and deleting window layouts, run against the shared
 * scene of the Scene collection. Each test gets its own instance. The constructor switches layout
 * mode on and clears all windows, and Dispose deletes the slot files the tests write, then puts
 * back the layout mode and favorite layout read when the instance was built. Tests drive the app
 * through ApiClient messages and wait with Scene.FramesUntil for results that appear over frames.
 * They check both the live windows and the Layout_N.json files, parsed with Newtonsoft.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using uWindowCapture;
using Valve.VR;
using XSOverlay;
using Xunit;

namespace Tests
{
    // Window layouts (job 13): slots saved to, listed from, loaded from and deleted from
    // layouts/Layout_N.json through the API, in layout mode where the layout buttons are.
    [Collection("Scene")]
    public class LayoutTests : IDisposable
    {
        readonly SceneFixture Scene;
        readonly ApiClient Api;
        /// <summary>
        /// Field initializers run before the constructor body, so WasInLayoutMode and Favorite hold
        /// the values from before the constructor turns layout mode on; Dispose restores them.
        /// </summary>
        readonly Overlay_Manager Manager = Overlay_Manager.Instance;
        readonly bool WasInLayoutMode = Overlay_Manager.Instance.editMode;
        readonly string Favorite = XSettingsManager.Instance.Settings.FavoriteLayout;
        readonly string Folder = Path.Combine(Application.persistentDataPath, "layouts");

        public LayoutTests(SceneFixture scene)
        {
            Scene = scene;
            Api = new ApiClient(scene, "layouttests");
            Scene.SetLayoutMode(true);
            // Removes windows a previous test left, so the window counts each test waits for start
            // from zero.
            Api.DeleteAll();
        }

        public void Dispose()
        {
            Api.DeleteAll();
            // Slots 0, 1, 3 and 5 are those the tests in this class write; slot 2 is only named as
            // a favorite and has no file.
            string[] slots = { "0", "1", "3", "5" };
            foreach (string slot in slots)
            {
                Api.Send("DeleteLayout", "", slot);
            }
            // Deletion happens over frames, so this polls until none of the four files exists; a
            // false result fails the test here.
            Assert.True(Scene.FramesUntil(() => slots.All(slot => !File.Exists(Path.Combine(Folder, $"Layout_{slot}.json")))));
            Scene.SetLayoutMode(WasInLayoutMode);
            XSettingsManager.Instance.SetSetting("FavoriteLayout", Favorite, null, true);
            Api.Dispose();
        }

        // Job 13: two windows on two displays, pinned/locked and curved differently, are saved to
        // slot 0 and listed; DeleteAll then LoadLayout 0 brings them back as they were;
        // FavoriteLayout 2 is stored; DeleteLayout 0 removes the file.
        [Fact]
        public void SaveListLoadFavoriteAndDeleteLayout()
        {
            UwcWindow primary = UwcManager.FindDesktop(0);
            // A second display at x 1920, 1280 by 1024, for the window that is saved with
            // desktopIndex 1.
            UwcWindow second = UwcManager.AddDesktop(1920, 0, 1280, 1024);
            try
            {
                Api.Send("Create");
                Api.Send("Create");
                // Create is handled over frames; the two new windows are then taken in list order,
                // which is also the order of the saved entries.
                Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2));
                Unity_Overlay a = Manager.ActiveOverlayComponents[0];
                Unity_Overlay b = Manager.ActiveOverlayComponents[1];
                // SetActiveOverlaySetting changes the hovered window, so each window is hovered
                // before its settings are sent: a is pinned, b captures the second display and
                // blocks input, which is saved and loaded as isLocked.
                Scene.Hover(a);
                Api.SetActiveOverlaySetting("Pin", true);
                Scene.Hover(b);
                Api.SetActiveOverlaySetting("CaptureSelect", second.id);
                Api.SetActiveOverlaySetting("BlockInput", true);
                // The curve a two-handed stretch leaves on the window.
                a.overlayCurveRadius = 0.25f;
                Assert.True(Scene.FramesUntil(() => b.WindowCaptureAPI.window == second));
                Scene.Frames(20);
                // Snapshot of each window's placement, width and opacity taken before the save,
                // compared first with the file and then with the reloaded windows.
                var saved = new[] { a, b }.Select(o => (o.transform.localPosition, o.transform.localRotation, o.widthInMeters, o.opacity)).ToArray();

                Api.Send("SaveLayout", "", "0");
                Api.Send("FavoriteLayout", "", "2");
                Api.Send("RequestLayoutInfo");
                JObject info = JObject.Parse((string)Api.WaitFor("UpdateLayoutInfo")["jsonData"]);
                // Slot 0 reports 2 windows in format version 3, and the favorite is "2" although
                // slot 2 holds no file.
                Assert.Equal((2, 3, "2"), ((int)info["layouts"][0]["windowCount"], (int)info["layouts"][0]["version"], (string)info["favorite"]));
                // The favorite is also written to the settings file, checked here without waiting.
                JObject config = JObject.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "config", "overlaySettings.json")));
                Assert.Equal("2", (string)config["FavoriteLayout"]);

                // Read without polling: the UpdateLayoutInfo reply above already listed slot 0.
                JObject file = JObject.Parse(File.ReadAllText(Path.Combine(Folder, "Layout_0.json")));
                Assert.Equal((3, 2), ((int)file["version"], (int)file["count"]));
                var entries = (JArray)file["windows"];
                for (int i = 0; i < 2; i++)
                {
                    // Positions must match exactly as an x, y, z array; of the rotation, stored as
                    // four numbers, only w at index 3 is checked.
                    Assert.Equal(new[] { saved[i].localPosition.x, saved[i].localPosition.y, saved[i].localPosition.z }, entries[i]["position"].ToObject<float[]>());
                    Assert.Equal(saved[i].localRotation.w, (float)entries[i]["rotation"][3]);
                    // scale holds the window's widthInMeters.
                    Assert.Equal((saved[i].widthInMeters, saved[i].opacity), ((float)entries[i]["scale"], (float)entries[i]["opacity"]));
                    // Each entry carries the device path of the display its window captures: the
                    // primary for a, the added display for b.
                    Assert.Equal(Lib.GetMonitorEdid((i == 0 ? primary : second).id).devicePath, (string)entries[i]["devicePath"]);
                }
                Assert.Equal((0.25f, 0f), ((float)entries[0]["curvature"], (float)entries[1]["curvature"]));
                // Pinned on a only, and b's BlockInput shows as isLocked.
                Assert.Equal((true, false, false, true), ((bool)entries[0]["isPinned"], (bool)entries[0]["isLocked"], (bool)entries[1]["isPinned"], (bool)entries[1]["isLocked"]));
                Assert.Equal((0, 1), ((int)entries[0]["desktopIndex"], (int)entries[1]["desktopIndex"]));

                Api.DeleteAll();
                Api.Send("LoadLayout", "", "0");
                // The load counts as done when both windows are active and a's curve of 0.25 is
                // back.
                Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2 && Manager.ActiveOverlayComponents.All(o => o.gameObject.activeInHierarchy)
                    && Mathf.Approximately(Manager.ActiveOverlayComponents[0].overlayCurveRadius, 0.25f)));
                Unity_Overlay[] loaded = Manager.ActiveOverlayComponents.ToArray();
                for (int i = 0; i < 2; i++)
                {
                    // Tolerances are 1e-5 in position and 0.01 degrees of rotation, as
                    // Quaternion.Angle gives degrees.
                    Assert.True(Vector3.Distance(saved[i].localPosition, loaded[i].transform.localPosition) < 1e-5f);
                    Assert.True(Quaternion.Angle(saved[i].localRotation, loaded[i].transform.localRotation) < 0.01f);
                    Assert.True(loaded[i].overlayRootObject.activeInHierarchy);
                    // The VR overlay behind each window is visible, not just its scene object
                    // active.
                    Assert.True(VRRuntime.FindOverlay(loaded[i].overlayKey).Visible);
                }
                Assert.Equal((true, false, false, true), (loaded[0].isPinned, loaded[0].IsLocked, loaded[1].isPinned, loaded[1].IsLocked));
                Assert.Equal(0f, loaded[1].overlayCurveRadius);
                // Assert.Same: the loaded windows are bound to the very display objects they were
                // saved from.
                Assert.Same(primary, loaded[0].WindowCaptureAPI.window);
                Assert.Same(second, loaded[1].WindowCaptureAPI.window);

                Api.Send("DeleteLayout", "", "0");
                Assert.True(Scene.FramesUntil(() => !File.Exists(Path.Combine(Folder, "Layout_0.json"))));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests see no windows and only the
                // primary display.
                Api.DeleteAll();
                UwcManager.Remove(second);
            }
        }

        // A layout loaded with layout mode off leaves its windows inactive; loading a
        // three-window layout over a two-window one still clears the two first.
        [Fact]
        public void LoadOverLayoutLoadedOutsideLayoutMode()
        {
            // LogRecorder collects log lines until it is disposed at the end of the test; Has
            // looks for a fragment in them.
            using var log = new LogRecorder();
            Api.Send("Create");
            Api.Send("Create");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2));
            Api.Send("SaveLayout", "", "0");
            Api.Send("Create");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 3));
            // Slot 0 now holds two windows and slot 1 three.
            Api.Send("SaveLayout", "", "1");
            Api.DeleteAll();
            Scene.SetLayoutMode(false);
            Api.Send("LoadLayout", "", "0");
            // The count still reaches 2 with layout mode off, although the windows stay inactive.
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2));
            Scene.Frames(10);
            Api.Send("LoadLayout", "", "1");
            // The count cannot show the second load starting, so the log line marks it. Ten frames
            // later exactly 3 windows remain, where keeping slot 0's two would give 5.
            Assert.True(Scene.FramesUntil(() => log.Has("Loading layout 1")));
            Scene.Frames(10);
            Assert.Equal(3, Manager.ActiveOverlayComponents.Count);
            // An exception logged during either load fails the test.
            Assert.False(log.Has("Exception"));
        }

        // A plugin app's window open beside a capture window has no entry in the saved layout, and
        // the count is that of the entries, so the load brings back the capture window alone.
        [Fact]
        public void SaveLeavesOutAppWindows()
        {
            using var log = new LogRecorder();
            // A plugin app is made on disk for this test: app.json with name, URL, size, scale and
            // icon colour, and an index page.
            string folder = Path.Combine(Scene.GameDataPath, "StreamingAssets", "Plugins", "Applications", "LayoutApp");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "app.json"), JsonConvert.SerializeObject(new { Name = "Layout App", URL = "localhost", ResWidth = 800, ResHeight = 600, DefaultScale = 0.6f, IconColor = new[] { 0.2f, 0.4f, 0.6f } }));
            File.WriteAllText(Path.Combine(folder, "index.html"), "<p>app</p>");
            Manager.AppDrawerOverlay.SetActive(true);
            // Clicks the first PluginApp button in the opened app drawer, which opens the app as a
            // window.
            Manager.AppDrawerOverlay.GetComponentInChildren<PluginApp>().GetComponent<Button>().onClick.Invoke();
            Api.Send("Create");
            // ActiveOverlayWindows counts the app window with the capture window, giving 2.
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayWindows.Count == 2));
            Api.Send("SaveLayout", "", "3");
            string path = Path.Combine(Folder, "Layout_3.json");
            Assert.True(Scene.FramesUntil(() => File.Exists(path)));
            JObject file = JObject.Parse(File.ReadAllText(path));
            // count and the windows array both say 1: the app window is left out, and the count
            // follows the entries, not the 2 open windows.
            Assert.Equal((1, 1), ((int)file["count"], ((JArray)file["windows"]).Count));

            Api.DeleteAll();
            Api.Send("LoadLayout", "", "3");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 1));
            Scene.Frames(10);
            // The single loaded window is the capture window.
            Assert.False(Manager.ActiveOverlayComponents.Single().IsPluginApplication);
            Assert.False(log.Has("Exception"));
            // Closes the drawer and removes the app folder, so later tests see no such app.
            Manager.AppDrawerOverlay.SetActive(false);
            Directory.Delete(folder, true);
        }

        // A window whose process has exited has no entry in the saved layout; the rest is saved.
        [Fact]
        public void SaveLeavesOutWindowsOfExitedProcesses()
        {
            using Process exited = Process.Start("true");
            // "true" exits at once; waiting for it makes sure its process id names no running
            // process when the window below is given it.
            exited.WaitForExit();
            // A window owned by that exited process, for the second window to capture.
            UwcWindow closed = UwcManager.AddWindow("Closed", 100, 100, 800, 600, exited.Id);
            try
            {
                Api.Send("Create");
                Api.Send("Create");
                Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 2));
                Scene.Hover(Manager.ActiveOverlayComponents[1]);
                Api.SetActiveOverlaySetting("CaptureSelect", closed.id);
                Api.Send("SaveLayout", "", "3");
                string path = Path.Combine(Folder, "Layout_3.json");
                Assert.True(Scene.FramesUntil(() => File.Exists(path)));
                JObject file = JObject.Parse(File.ReadAllText(path));
                // Only the first window, still on desktop 0, is saved, and count follows the
                // entries.
                Assert.Equal((1, 0), ((int)file["count"], (int)file["windows"][0]["desktopIndex"]));
            }
            finally
            {
                UwcManager.Remove(closed);
            }
        }

        // A second layout handler, as a reloaded scene makes, leaves the first as the one the API
        // loads through, so a loaded layout still shows.
        [Fact]
        public void SecondHandlerLeavesTheFirst()
        {
            Api.Send("Create");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 1));
            Api.Send("SaveLayout", "", "3");
            Assert.True(Scene.FramesUntil(() => File.Exists(Path.Combine(Folder, "Layout_3.json"))));
            GameObject second = new GameObject("SecondLayoutHandler");
            // AddComponent runs Awake at once; the two frames let the new handler's Start run as
            // well before the load.
            second.AddComponent<LayoutHandler>();
            Scene.Frames(2);
            Api.DeleteAll();
            Api.Send("LoadLayout", "", "3");
            // Window count 1 and active: the load went through the first handler and showed its
            // window.
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 1 && Manager.ActiveOverlayComponents[0].gameObject.activeInHierarchy));
            // Unity destroys the object at the end of the frame, after which the first handler is
            // again the only one.
            UnityEngine.Object.Destroy(second);
        }

        // Load rules: saved entries whose display was unplugged or whose window was closed are
        // deleted (two in a row here), and the load goes on to show the rest.
        [Fact]
        public void LoadDeletesEntriesWhoseDisplayOrWindowIsGone()
        {
            UwcWindow primary = UwcManager.FindDesktop(0);
            UwcWindow second = UwcManager.AddDesktop(1920, 0, 1280, 1024);
            // Owned by this test's own process, which is running, so unlike the exited case it is
            // saved.
            UwcWindow notes = UwcManager.AddWindow("Notes", 100, 100, 800, 600, Environment.ProcessId);
            try
            {
                for (int i = 0; i < 3; i++)
                {
                    Api.Send("Create");
                }
                Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 3));
                Scene.Hover(Manager.ActiveOverlayComponents[1]);
                // Windows 1 and 2 are pointed at the second display and the Notes window; window 0
                // keeps desktop 0.
                Api.SetActiveOverlaySetting("CaptureSelect", second.id);
                Scene.Hover(Manager.ActiveOverlayComponents[2]);
                Api.SetActiveOverlaySetting("CaptureSelect", notes.id);
                Api.Send("SaveLayout", "", "1");
                Assert.True(Scene.FramesUntil(() => File.Exists(Path.Combine(Folder, "Layout_1.json"))));
                JArray entries = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Folder, "Layout_1.json")))["windows"];
                // A window capture is saved with desktopIndex -1 and its title, the desktops with
                // their index.
                Assert.Equal(new[] { 0, 1, -1 }, entries.Select(e => (int)e["desktopIndex"]));
                Assert.Equal("Notes", (string)entries[2]["title"]);

                Api.DeleteAll();
                // The display and the window are removed before loading, so entries 1 and 2 both
                // have nothing to attach to and are deleted one after the other.
                UwcManager.Remove(second);
                UwcManager.Remove(notes);
                Api.Send("LoadLayout", "", "1");
                // FindOverlay may give null until the overlay exists, hence ?. and == true.
                Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 1 && VRRuntime.FindOverlay(Manager.ActiveOverlayComponents[0].overlayKey)?.Visible == true));
                Unity_Overlay shown = Manager.ActiveOverlayComponents[0];
                Assert.Same(primary, shown.WindowCaptureAPI.window);
                // The manager's id list holds only the shown window's key, parsed as a number: the
                // deleted entries left no id behind.
                Assert.Equal(new[] { int.Parse(shown.overlayKey) }, Manager.OverlayIds);
                // Among the VR overlays, only one has a numeric key like the window's, so the
                // deleted entries left no overlay either.
                Assert.Equal(1, VRRuntime.Overlays.Values.Count(o => int.TryParse(o.Key, out _)));
            }
            finally
            {
                Api.DeleteAll();
                UwcManager.Remove(second);
                UwcManager.Remove(notes);
            }
        }

        // An old version-2 layout file is rewritten as version 3 when the layouts are read at
        // start (the handler's own Start, run again since the scene starts once per process),
        // and loads as saved.
        [Fact]
        public void StartUpgradesVersion2File()
        {
            string path = Path.Combine(Folder, "Layout_5.json");
            // Written straight into the layouts folder in the old field layout: one array per
            // property, each with a single element for the one window.
            File.WriteAllText(path, JsonConvert.SerializeObject(new
            {
                LayoutFormatVersion = 2,
                SavedWindowCount = 1,
                WindowPositions = new[] { new { x = 0.1f, y = -0.2f, z = 0.9f } },
                WindowRotations = new[] { new { x = 0f, y = 0.1305262f, z = 0f, w = 0.9914449f } },
                WindowScales = new[] { 1.5f }, WindowOpacities = new[] { 0.8f }, WindowCurvatures = new[] { 0.1f },
                WindowModLock = new[] { false }, WindowModBlockMouse = new[] { false }, WindowModAutoHide = new[] { false },
                WindowModPin = new[] { true }, WindowIsDesktopCapture = new[] { true }, WindowIsWindowCapture = new[] { false },
                WindowIsRotated90 = new[] { false }, WindowIsRotated180 = new[] { false }, WindowIsRotated270 = new[] { false },
                WindowUpdateRateMin = new[] { 5 }, WindowUpdateRateMax = new[] { 60 },
                WindowAttachedToDevice = new[] { false }, AttachedIndex = new[] { 0 }, AttachedCustomIndex = new[] { 0 },
                WindowMonitorIndex = new[] { 0 },
                WindowTitle = new[] { @"\\.\DISPLAY1" }, FallbackCapturePath = new[] { "" },
                WindowResolution = new[] { new { x = 1920f, y = 1080f } },
                WindowClassName = new[] { "" }, WindowImageName = new[] { "" }, WindowProcessName = new[] { "Display" }
            }));
            // Calls the private Start of the existing LayoutHandler by reflection; the call is
            // synchronous, so the file is rewritten by the time it returns.
            typeof(LayoutHandler).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(LayoutHandler.Instance, null);

            JObject file = JObject.Parse(File.ReadAllText(path));
            // Version 3, count 1 from SavedWindowCount, and name set to the file name.
            Assert.Equal((3, 1, "Layout_5.json"), ((int)file["version"], (int)file["count"], (string)file["name"]));
            JToken entry = file["windows"][0];
            Assert.Equal(new[] { 0.1f, -0.2f, 0.9f }, entry["position"].ToObject<float[]>());
            // Scale 1.5, opacity 0.8, curvature 0.1 and the pin come over from the old arrays, and
            // the window sits on desktop 0.
            Assert.Equal((1.5f, 0.8f, 0.1f, true, 0), ((float)entry["scale"], (float)entry["opacity"], (float)entry["curvature"], (bool)entry["isPinned"], (int)entry["desktopIndex"]));

            Api.Send("LoadLayout", "", "5");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayComponents.Count == 1 && Manager.ActiveOverlayComponents[0].gameObject.activeInHierarchy));
            Unity_Overlay window = Manager.ActiveOverlayComponents[0];
            Assert.True(Vector3.Distance(new Vector3(0.1f, -0.2f, 0.9f), window.transform.localPosition) < 1e-5f);
            Assert.True(window.isPinned);
            Assert.Same(UwcManager.FindDesktop(0), window.WindowCaptureAPI.window);
            // Polled instead of checked once, so the test passes when these values reach the
            // window during the frames after it becomes active.
            Assert.True(Scene.FramesUntil(() => Mathf.Approximately(window.widthInMeters, 1.5f) && Mathf.Approximately(window.opacity, 0.8f) && Mathf.Approximately(window.overlayCurveRadius, 0.1f)));
        }
    }
}
