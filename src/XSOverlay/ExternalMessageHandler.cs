/*
 * Links the overlay in two directions with programs on the same machine. Awake reads ports from a
 * JSON config, then starts a background thread that receives JSON notifications over UDP on the
 * loopback address. The thread appends each one to a locked list, and Update on the main thread
 * takes one from the front each frame and passes it to the event system. Outbound, an OSC client
 * on the configured send port publishes controller and tracker battery levels whenever devices are
 * polled. LoadConfig must run first, since both the thread and the OSC client read their ports
 * from Config.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using static XSOverlay.Websockets.API.Objects;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using static XSOverlay.Websockets.API.Enums;
using uOSC;

namespace XSOverlay
{
	public class ExternalMessageHandler : MonoBehaviour
	{
		public static ExternalMessageHandler Instance;
		public ExternalMessageAPIConfig Config;
		public uOscClient OscClient;

		/// <summary>
		/// Shared by the UDP thread and the main thread; every access is inside a lock on
		/// NotificationQueueLock.
		/// </summary>
		List<NotificationObject> NotificationQueue;
		readonly object NotificationQueueLock = new object();

		Thread UDPListener;
		UdpClient client;

		bool Initialized = false;

		public struct ExternalMessageAPIConfig
		{
			public int UdpPort { get; set; }
			public int WebSocketPort { get; set; }
			public int OscListenPort { get; set; }
			public int OscSendPort { get; set; }
			public string OscOutputPath { get; set; }
		}

		private void Awake()
		{
			Instance = this;

			XSTools.log("External Message Handler is not yet initialized, initializing now.");

			LoadConfig();
			// The queue is created before the listener thread starts, so an early message has a list to join.
			NotificationQueue = new List<NotificationObject>();
			UDPListener = new Thread(ReceiveMessages);
			UDPListener.Name = "XSOverlay UDP Thread";
			UDPListener.Start();

			// Expects a uOscClient component on the same GameObject.
			OscClient = GetComponent<uOscClient>();
			OscClient.port = Config.OscSendPort;
			XSTools.log("OSC Initialized!");

			SubscribeToEvents();
		}
		
		void LoadConfig()
		{
			// A missing or unreadable file throws here, which stops Awake before the listener and
			// the OSC client are set up.
			string text = File.ReadAllText(Application.streamingAssetsPath + "/Plugins/Config/ExternalMessageAPIConfig.json");
			XSTools.log("Found External Message API Config:\n" + text);

			Config = JsonConvert.DeserializeObject<ExternalMessageAPIConfig>(text);
			XSTools.log(string.Format("UDP Port {0} hooked!", Config.UdpPort));
			XSTools.log(string.Format("OSC Ports | Listen {0} / Send {1} hooked!", Config.OscListenPort, Config.OscSendPort));
		}

		// Each event that the overlay sends out to external services gets hooked up to a method in this script.
		private void SubscribeToEvents()
		{
			XSOEventSystem.OnDevicesPolled += SendDeviceOSCEvents;
		}
		
		void OnApplicationQuit()
		{
			// Closing the client makes the blocked Receive throw, which ends the listener loop.
			if (UDPListener.IsAlive)
	        {
				client?.Close();
				XSTools.log(string.Format("Killing UDP port {0} as the application is shutting down.", Config.UdpPort));
			}
		}

		// Update is called once per frame
		void Update()
	    {
			lock (NotificationQueueLock)
			{
				// One notification per frame: three arriving together are raised over three
				// frames, oldest first.
				if (NotificationQueue.Count > 0)
				{
					XSOEventSystem.Current.EventQueueNotification(NotificationQueue[0]);
					NotificationQueue.RemoveAt(0);
				}
			}
	    }

	    private void ReceiveMessages()
	    {
			XSTools.log("UDP Listener Initialized!");
			// Receive blocks, so this thread only ends when quit closes the socket.
			client = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.1"), Config.UdpPort));
			// Receive overwrites this with the sender's address on each call.
			IPEndPoint endpoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), Config.UdpPort);

			while (true)
			{
				byte[] datagram;
				try
				{
					datagram = client.Receive(ref endpoint);
				}
				catch (Exception)
				{
					break;
				}

				// Empty datagrams are skipped without parsing.
				if (datagram.Length == 0)
				{
					continue;
				}

				try
				{
					// Bad JSON or decoding errors are caught below and logged, and the loop keeps
					// listening.
					NotificationObject notificationMSG = JsonConvert.DeserializeObject<NotificationObject>(System.Text.Encoding.UTF8.GetString(datagram, 0, datagram.Length));

					// Values other than None and Notifcation match no case and are ignored.
					switch ((NotificationType)notificationMSG.messageType)
					{
						case NotificationType.None:
	                        {
	                            XSTools.log("RECEIVE_EVENT_NONE");
	                            XSTools.log("Why are you trying to send a message of type None? What do you think that will accomplish? It won't accomplish ANYTHING! I'll tell you that much right now. There's totally not an easter egg or anything hidden behind this. Not at all. Don't even bother looking.");
	                            break;
	                        }

						case NotificationType.Notifcation:
	                        {
	                            XSTools.log("RECEIVE_EVENT_NOTIFICATION: Source: " + notificationMSG.sourceApp + " | Title: " + notificationMSG.title);
	                            // type is forced to 0 on every queued notification, whatever the
	                            // sender set.
	                            notificationMSG.type = 0;
	                            lock (NotificationQueueLock)
	                            {
	                                NotificationQueue.Add(notificationMSG);
	                            }
	                            break;
	                        }
					}
				}
				catch (Exception ex)
				{
					XSTools.log(string.Format("RECEIVE_EVENT_ERROR: \n{0}", ex));
					continue;
				}
			}
		}

	    public void SendOSC(string path, object msg)
	    {
	        if (OscClient.isRunning)
	        {
	            OscClient.Send(Config.OscOutputPath + path, msg);
	        }
			else
	        {
				XSTools.logErr($"Could not send OSC message, client wasn't running when the message was attempted.");
	        }
		}

	    void SendDeviceOSCEvents()
	    {
			// Battery percentages become 0 to 1: 85 gives 0.85, and anything over 100 clamps to 1.
			// Each address is OscOutputPath followed by the value name.
			OscClient.Send(Config.OscOutputPath + "leftControllerBattery", Mathf.Clamp01(DeviceManager.Instance.GetLeftControllerBattery() / 100f));
			OscClient.Send(Config.OscOutputPath + "rightControllerBattery", Mathf.Clamp01(DeviceManager.Instance.GetRightControllerBattery() / 100f));
			OscClient.Send(Config.OscOutputPath + "averageControllerBattery", Mathf.Clamp01(DeviceManager.Instance.GetAverageControllerBattery() / 100f));
			OscClient.Send(Config.OscOutputPath + "averageTrackerBattery", Mathf.Clamp01(DeviceManager.Instance.GetAverageTrackerBattery() / 100f));
		}
	}
}
