using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StbImageWriteSharp;
using UnityEngine;
using XSOverlay;
using XSOverlay.WebApp;
using Xunit;

namespace Tests
{
    [Collection("Scene")]
    public class NotificationTests
    {
        readonly SceneFixture Scene;

        public NotificationTests(SceneFixture scene)
        {
            Scene = scene;
        }

        // Job 5: a UDP datagram and an API SendNotification reach a Notifications subscriber with
        // the icon packed as PNG: the built-in default, an image file, the warning image, base64
        // passed through, and the default for a path that cannot be read.
        [Fact]
        public void UdpAndApiNotificationsReachSubscriberWithPngIcon()
        {
            using var client = Subscribe("notify-icons");
            Texture2D defaultImage = Image("NotificationImageDEFAULT");
            Texture2D warningImage = Image("NotificationImageWARNING");
            // GetValue returns the handler's own texture, not a copy, so this changes the warning
            // image the handler sends, and the pixel compared later is one the test itself set.
            warningImage.SetPixel(0, 0, Color.red);
            warningImage.Apply();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            using (var stream = File.Create(file))
            {
                // A 5 by 3 all-black RGB image of 45 bytes, written as JPEG at quality 90.
                new ImageWriter().WriteJpg(new byte[5 * 3 * 3], 5, 3, ColorComponents.RedGreenBlue, stream, 90);
            }
            var fileImage = new Texture2D(2, 2);
            // LoadImage replaces the 2 by 2 placeholder with the decoded 5 by 3 image, the
            // expected icon for the file.
            fileImage.LoadImage(File.ReadAllBytes(file));

            // No icon field, so the default image is expected.
            SendUdp("{\"messageType\":1,\"title\":\"T\",\"content\":\"C\"}");
            AssertPng(defaultImage, Icon(client, "T"));
            SendUdp(JsonConvert.SerializeObject(new { messageType = 1, title = "file", icon = file }));
            AssertPng(fileImage, Icon(client, "file"));
            File.Delete(file);
            // The name "warning" picks the built-in warning image.
            client.Send("SendNotification", JsonConvert.SerializeObject(new { title = "warning", icon = "warning" }));
            AssertPng(warningImage, Icon(client, "warning"));
            client.Send("SendNotification", JsonConvert.SerializeObject(new { title = "missing", icon = file + ".missing" }));
            AssertPng(defaultImage, Icon(client, "missing"));
            // With useBase64Icon the icon text comes back unchanged, so it is compared as a
            // string, not decoded.
            client.Send("SendNotification", JsonConvert.SerializeObject(new { title = "b64", icon = "AAAA", useBase64Icon = true }));
            Assert.Equal("AAAA", Icon(client, "b64"));
        }

        // A datagram of messageType 0 or one that is not JSON is logged and skipped; the listener
        // keeps going.
        [Fact]
        public void BadDatagramsAreLoggedAndListenerGoesOn()
        {
            using var log = new LogRecorder();
            using var client = Subscribe("notify-errors");
            SendUdp("not json");
            SendUdp("{\"messageType\":0,\"title\":\"none\"}");
            SendUdp("{\"messageType\":1,\"title\":\"after\"}");
            Assert.NotNull(Icon(client, "after"));
            // With no wait this only looks at messages already received, which include the one
            // sent after it.
            Assert.Null(client.WaitFor("Notification", 0, m => Title(m) == "none"));
            // The non-JSON datagram logs RECEIVE_EVENT_ERROR, and the messageType 0 one logs a
            // line ending in RECEIVE_EVENT_NONE.
            Assert.Contains(log, line => line.Contains("| RECEIVE_EVENT_ERROR"));
            Assert.Contains(log, line => line.EndsWith("| RECEIVE_EVENT_NONE"));
        }

        // The listener binds 127.0.0.1 alone, so its port is still free on another address.
        [Fact]
        public void UdpListenerBindsLoopbackOnly()
        {
            int port = (int)Scene.Config["UdpPort"];
            using var other = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), port));
            Assert.Equal(port, ((IPEndPoint)other.Client.LocalEndPoint).Port);
        }

        // Job 6: OSC messages on the config's send port when layout mode toggles and when a window
        // is created.
        [Fact]
        public void LayoutModeAndWindowCountGoOutOverOsc()
        {
            using var osc = Scene.Osc();
            using var client = new ApiClient(Scene, "notify-osc");
            string path = Scene.OscPath;
            Overlay_Manager.Instance.ClearOverlays();
            bool layoutMode = Overlay_Manager.Instance.editMode;

            client.Send("ToggleLayoutMode");
            // isOverlayOpen carries the new layout mode after each toggle.
            Assert.Equal(!layoutMode, Scene.ReceiveOsc(osc, path + "isOverlayOpen"));
            client.Send("ToggleLayoutMode");
            Assert.Equal(layoutMode, Scene.ReceiveOsc(osc, path + "isOverlayOpen"));
            client.Send("Create");
            // ClearOverlays above left none, so the created window makes the count 1.
            Assert.Equal(1, Scene.ReceiveOsc(osc, path + "openOverlayCount"));
            Overlay_Manager.Instance.ClearOverlays();
            Scene.SetLayoutMode(layoutMode);
        }

        ApiClient Subscribe(string name)
        {
            var client = new ApiClient(Scene, name);
            client.Send("SubscribeToEvents", "[\"Notifications\"]");
            // Waits until the server lists the subscriber by name, so the notifications sent next
            // have it to reach.
            Assert.True(Scene.FramesUntil(() => ServerClientBridge.Instance.Api.Subscribers.ContainsKey(name)));
            return client;
        }

        void SendUdp(string json)
        {
            using var udp = new UdpClient();
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            udp.Send(bytes, bytes.Length, "127.0.0.1", (int)Scene.Config["UdpPort"]);
        }

        static string Title(JObject message)
        {
            return (string)JObject.Parse((string)message["jsonData"])["title"];
        }

        static string Icon(ApiClient client, string title)
        {
            // Fails the test if no Notification with this title arrives within the wait.
            JObject message = client.WaitFor("Notification", 5, m => Title(m) == title);
            Assert.NotNull(message);
            return (string)JObject.Parse((string)message["jsonData"])["icon"];
        }

        static Texture2D Image(string field)
        {
            // Reads a private instance field of the NotificationHandler singleton by name.
            return (Texture2D)typeof(NotificationHandler).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(NotificationHandler.Instance);
        }

        // The icon is a PNG of the expected image's size and first pixel.
        static void AssertPng(Texture2D expected, string icon)
        {
            byte[] png = Convert.FromBase64String(icon);
            // The first four bytes of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
            var decoded = new Texture2D(2, 2);
            // LoadImage returns false for data it cannot decode; on success it resizes the
            // placeholder to the image.
            Assert.True(decoded.LoadImage(png));
            Assert.Equal((expected.width, expected.height), (decoded.width, decoded.height));
            Assert.Equal(expected.GetPixel(0, 0), decoded.GetPixel(0, 0));
        }
    }
}
