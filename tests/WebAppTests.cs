/*
 * Tests for the web app layer, run against one shared scene: an ApiClient sends commands and reads
 * replies, the HTTP server on the port after the WebSocket port serves the built-in pages, and
 * VRRuntime exposes the resulting overlay state. The long test depends on its own order. It opens
 * the hidden panels first so that RequestOverlayIDs can list them. It then writes a plugin folder,
 * moves the right-hand pose and changes HideTooltips. At the end it closes every window, restores
 * the poses and deletes the folder, so later tests in the collection start from the same scene.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using XSOverlay;
using XSOverlay.WebApp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another with a single fixture, so the scene
    /// state left by one test is what the next test sees.
    /// </summary>
    [Collection("Scene")]
    public class WebAppTests
    {
        readonly SceneFixture Scene;
        /// <summary>
        /// Taken from the singleton when the instance is built, so every test here reads the same
        /// manager the scene uses.
        /// </summary>
        readonly Overlay_Manager Manager = Overlay_Manager.Instance;

        public WebAppTests(SceneFixture scene)
        {
            Scene = scene;
        }

        string Page(string name)
        {
            return $"http://localhost:{Scene.WebSocketPort + 1}/apps/_UI/Default/{name}.html";
        }

        // Job 22: the six built-in pages load in their overlays and RequestOverlayIDs lists them;
        // a plugin app folder shows as a tile and a click opens its window, once, as it cannot
        // open several, at the app's scale; WindowDelete on the hovered app window closes it, and
        // DeleteAll closes a new one with the other windows; the tooltip shows the localized string beside the pointer's cursor, goes
        // on "false", and stays off while HideTooltips is set.
        [Fact]
        public void PagesLoadAppTileOpensWindowAndTooltipShowsAndGoes()
        {
            using var client = new ApiClient(Scene, "systemui_tooltip");
            // Settings and WindowSettings start hidden and register their web views only once
            // opened, so they must be opened before the ID request or their URLs would be missing
            // from the map.
            Open(client, "Settings", Page("Settings"));
            Open(client, "WindowSettings", Page("WindowSettings"));
            client.Send("RequestOverlayIDs");
            // The reply's jsonData is itself a JSON string, mapping each page URL to an overlay
            // handle.
            var ids = JsonConvert.DeserializeObject<Dictionary<string, ulong>>((string)client.WaitFor("UpdateOverlayIDs")["jsonData"]);
            using var http = new HttpClient();
            foreach (string name in new[] { "Wrist", "Settings", "WindowSettings", "WindowToolbar", "Tooltip", "Notification" })
            {
                Assert.Equal(Page(name), Manager.WebViewsOverlays[ids[Page(name)]]._webView.WebView.Url);
                Assert.Contains("systemui_", http.GetStringAsync(Page(name)).Result);
            }

            string folder = Path.Combine(Scene.GameDataPath, "StreamingAssets", "Plugins", "Applications", "WebAppsTest");
            Directory.CreateDirectory(folder);
            // The scale and resolution written here are what the assertions below compare against
            // the overlay width (0.6) and the web view size (800 by 600).
            File.WriteAllText(Path.Combine(folder, "app.json"), JsonConvert.SerializeObject(new { Name = "WebApps Test", URL = "localhost", ResWidth = 800, ResHeight = 600, DefaultScale = 0.6f, IconColor = new[] { 0.2f, 0.4f, 0.6f } }));
            File.WriteAllText(Path.Combine(folder, "index.html"), "<p>app</p>");
            // A 200 by 100 icon; the tile image is expected at 100 by 50, which keeps the 2:1
            // ratio.
            File.WriteAllBytes(Path.Combine(folder, "icon.png"), new Texture2D(200, 100).EncodeToPNG());
            Manager.AppDrawerOverlay.SetActive(true);
            PluginApp tile = Manager.AppDrawerOverlay.GetComponentInChildren<PluginApp>();
            Assert.Equal("WebApps Test", tile.GetComponentInChildren<TMP_Text>().text);
            Assert.Equal(new Vector2(100, 50), tile.GetComponentInChildren<RawImage>().rectTransform.sizeDelta);
            tile.GetComponent<Button>().onClick.Invoke();
            // A second click must not add another window, or Single below would throw.
            tile.GetComponent<Button>().onClick.Invoke();
            Unity_Overlay app = Manager.AllSceneOverlays.Single(o => o.IsPluginApplication);
            // A handle of 0 means the runtime overlay has not been created yet.
            Assert.True(Scene.FramesUntil(() => app.handle != 0 && VRRuntime.Overlays[app.handle].Visible));
            Assert.Equal("WebApps Test", VRRuntime.Overlays[app.handle].Name);
            // The expected URL joins the folder and the file with a forward slash rather than
            // Path.Combine.
            Assert.Equal(folder + "/index.html", app.WebViewHandler.WebView.Url);
            Assert.Equal(new Vector2Int(800, 600), app.WebViewHandler.WebView.Size);
            Assert.True(Scene.FramesUntil(() => Mathf.Abs(VRRuntime.Overlays[app.handle].Width - 0.6f) < 0.001f, 1));

            // The right pointer alone hovers the app window, so its cursor becomes the tooltip's
            // parent.
            VRDevice[] poses = SceneFixture.SavePoses();
            app.transform.position = new Vector3(0f, 2.5f, 1.2f);
            app.transform.rotation = Quaternion.identity;
            // The hand sits below and in front of the window and points up toward it, so only the
            // right pointer's ray hits it.
            VRRuntime.SetPose(VRRuntime.RightHand, new Vector3(0.2f, 1.2f, 0.3f), Quaternion.LookRotation(new Vector3(-0.2f, 1.3f, 0.9f)));
            Assert.True(Scene.FramesUntil(() => Player.Scene.RightPointer.HoveringOverlay == app));
            VROverlayState tip = VRRuntime.FindOverlay("tooltip");
            client.Send("RequestShowTooltip", "Tooltip_Create", "true");
            // The reply carries the localized text for the key as a quoted JSON string.
            Assert.Equal("\"Capture a new window\"", (string)client.WaitFor("UpdateTooltip")["jsonData"]);
            Assert.True(Scene.FramesUntil(() => tip.Visible && tip.Alpha == 1f));
            VROverlayState cursor = VRRuntime.FindOverlay("raycaster.rightpointer.visualcursor");
            // m3, m7 and m11 are the translation column of the row-major 3x4 overlay transform, so
            // this is the offset between the tooltip and the cursor in metres.
            Vector3 gap = new Vector3(tip.Transform.m3 - cursor.Transform.m3, tip.Transform.m7 - cursor.Transform.m7, tip.Transform.m11 - cursor.Transform.m11);
            Assert.InRange(gap.magnitude, 0.02f, 0.1f);
            client.Send("RequestShowTooltip", "", "false");
            Assert.True(Scene.FramesUntil(() => !tip.Visible));

            Unity_Overlay tooltip = Manager.WebViewsOverlays[ids[Page("Tooltip")]]._overlay;
            client.SetSetting("HideTooltips", "True");
            Assert.True(Scene.FramesUntil(() => !tooltip.gameObject.activeInHierarchy));
            client.Send("RequestShowTooltip", "Tooltip_Create", "true");
            // Absence cannot be waited on, so a fixed number of frames passes before checking that
            // the tooltip stayed hidden.
            Scene.Frames(20);
            Assert.False(tip.Visible);
            client.SetSetting("HideTooltips", "False");
            // Turned back on, the tooltip is active again but fully transparent until it is next
            // shown.
            Assert.True(Scene.FramesUntil(() => tooltip.gameObject.activeInHierarchy && tooltip.opacity == 0f));

            // The handle is kept because app compares equal to null once Unity destroys it.
            ulong handle = app.handle;
            client.Send("WindowDelete");
            Assert.True(Scene.FramesUntil(() => app == null && !VRRuntime.Overlays.ContainsKey(handle)));
            Assert.Empty(Manager.ActiveOverlayComponents);
            tile.GetComponent<Button>().onClick.Invoke();
            Manager.CreateNewOverlayWindow(false);
            // The reopened app window and the new overlay window make two.
            Assert.Equal(2, Manager.ActiveOverlayWindows.Count);
            client.Send("DeleteAll");
            // The wait below checks only the state after both requests.
            client.Send("DeleteAll");
            Assert.True(Scene.FramesUntil(() => Manager.ActiveOverlayWindows.Count == 0 && !Manager.AllSceneOverlays.Any(o => o.IsPluginApplication)));
            SceneFixture.RestorePoses(poses);
            Manager.AppDrawerOverlay.SetActive(false);
            Directory.Delete(folder, true);
            // A few frames let the destroyed overlays and the pose changes settle before the next
            // test.
            Scene.Frames(5);
        }

        // A local file URL fails the URL check in any case and with or without the double slash.
        [Theory]
        [InlineData("file:///tmp/page.html", false)]
        [InlineData("FILE:///tmp/page.html", false)]
        [InlineData("file:/tmp/page.html", false)]
        [InlineData("http://localhost/apps/page.html", true)]
        public void ValidateUrlRefusesLocalFiles(string url, bool valid)
        {
            Assert.Equal(valid, XSTools.ValidateURL(url));
        }

        // A page the HTTP server does not have takes the FAILED path.
        [Fact]
        public void MissingPageTakesFailedPath()
        {
            // Collects log messages while it lives, for the checks below.
            using var log = new LogRecorder();
            var page = new GameObject("WebAppsMissingPage");
            // The object stays inactive while the fields are set, so the components start with the
            // URL and size already in place.
            page.SetActive(false);
            page.AddComponent<Unity_Overlay>();
            OverlayWebView web = page.AddComponent<OverlayWebView>();
            web.URL = Page("NoSuchPage");
            web.Width = 256;
            web.Height = 128;
            page.SetActive(true);

            Assert.True(Scene.FramesUntil(() => log.Has("UI LOAD FAILED")));
            Assert.Contains($"[WebView] Failed to load {Page("NoSuchPage")}: HTTP 404 Not Found", log);
            // Destroy happens at the end of the frame, so two frames pass before the test ends.
            Object.Destroy(page);
            Scene.Frames(2);
        }

        // A panel that starts hidden loads its page when it first opens; it is closed again.
        void Open(ApiClient client, string command, string url)
        {
            if (Manager.WebViewsOverlayIDMap.ContainsKey(url))
            {
                return;
            }
            client.Send(command);
            Assert.True(Scene.FramesUntil(() => Manager.WebViewsOverlayIDMap.ContainsKey(url)));
            // The first send opens the panel; the pause lets the page finish registering before
            // the second send closes it again.
            Scene.Frames(5);
            client.Send(command);
            // Waits for the close to complete so that later checks see the panel hidden.
            Scene.Frames(30);
        }
    }
}
