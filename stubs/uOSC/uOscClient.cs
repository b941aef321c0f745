// Stand-in for the uOSC library: a working OSC 1.0 client that sends each message as a UDP datagram.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace uOSC
{
    public class uOscClient : MonoBehaviour
    {
        public string address = "127.0.0.1";
        public int port = 3333;

        private UdpClient udp;
        private readonly object sendLock = new object();

        public bool isRunning
        {
            get { return udp != null; }
        }

        private void OnEnable()
        {
            lock (sendLock)
            {
                udp = new UdpClient();
            }
        }

        private void OnDisable()
        {
            lock (sendLock)
            {
                udp?.Close();
                udp = null;
            }
        }

        /// <summary>
        /// Encodes and sends at once on the calling thread, under the lock. uOSC itself queues
        /// messages and sends them from its own thread, so here the caller waits for the datagram
        /// to go out.
        /// </summary>
        public void Send(string address, params object[] values)
        {
            byte[] packet;
            try
            {
                packet = OscMessage.Encode(address, values);
            }
            catch (ArgumentException e)
            {
                Debug.LogError("uOSC: " + e.Message);
                return;
            }
            lock (sendLock)
            {
                if (udp == null)
                {
                    return;
                }
                try
                {
                    // The address and port are read at each send, so changes made after start apply.
                    udp.Send(packet, packet.Length, this.address, port);
                }
                catch (SocketException e)
                {
                    Debug.LogError("uOSC: could not send to " + this.address + ":" + port + ": " + e.Message);
                }
            }
        }
    }

    internal static class OscMessage
    {
        // OSC 1.0: address pattern, type tag string, then the arguments, each part padded to 4 bytes.
        public static byte[] Encode(string address, object[] values)
        {
            values = values ?? new object[0];
            var tags = new StringBuilder(",");
            var args = new MemoryStream();
            foreach (object value in values)
            {
                switch (value)
                {
                    case int i:
                        tags.Append('i');
                        WriteBigEndian(args, BitConverter.GetBytes(i));
                        break;
                    case float f:
                        tags.Append('f');
                        WriteBigEndian(args, BitConverter.GetBytes(f));
                        break;
                    case string s:
                        tags.Append('s');
                        WriteString(args, s);
                        break;
                    case byte[] blob:
                        tags.Append('b');
                        WriteBigEndian(args, BitConverter.GetBytes(blob.Length));
                        args.Write(blob, 0, blob.Length);
                        Pad(args);
                        break;
                    case bool b:
                        // A bool is carried by its tag alone.
                        tags.Append(b ? 'T' : 'F');
                        break;
                    default:
                        throw new ArgumentException("cannot send a value of type " + (value == null ? "null" : value.GetType().Name) + " to " + address);
                }
            }
            var packet = new MemoryStream();
            WriteString(packet, address);
            WriteString(packet, tags.ToString());
            args.WriteTo(packet);
            return packet.ToArray();
        }

        private static void WriteBigEndian(MemoryStream stream, byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        // An OSC string: the characters, a terminating zero, then zeros up to a multiple of 4.
        private static void WriteString(MemoryStream stream, string s)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            stream.Write(bytes, 0, bytes.Length);
            stream.WriteByte(0);
            Pad(stream);
        }

        private static void Pad(MemoryStream stream)
        {
            while (stream.Length % 4 != 0)
            {
                stream.WriteByte(0);
            }
        }
    }
}
