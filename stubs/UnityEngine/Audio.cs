// Stand-in for the game engine's audio: clips know their length, sources record what they play and are busy for the clip's length of engine time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        OGGVORBIS = 14
    }

    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }

        // Reads an Ogg Vorbis or WAV file's headers for rate, channels and length; no samples are decoded,
        // as nothing here plays sound. Returns null for data that is neither.
        internal static AudioClip FromFileData(string name, byte[] data, AudioType type)
        {
            if (data == null || data.Length < 44)
            {
                return null;
            }
            if (Encoding.ASCII.GetString(data, 0, 4) == "RIFF" && Encoding.ASCII.GetString(data, 8, 4) == "WAVE")
            {
                int ch = BitConverter.ToInt16(data, 22);
                int rate = BitConverter.ToInt32(data, 24);
                int bits = BitConverter.ToInt16(data, 34);
                int dataSize = data.Length - 44;
                for (int p = 12; p + 8 <= data.Length;)
                {
                    int size = BitConverter.ToInt32(data, p + 4);
                    if (Encoding.ASCII.GetString(data, p, 4) == "data")
                    {
                        dataSize = Math.Min(size, data.Length - p - 8);
                        break;
                    }
                    p += 8 + size + (size & 1);
                }
                int frame = Math.Max(1, ch * bits / 8);
                return Create(name, dataSize / frame, ch, rate, false);
            }
            if (Encoding.ASCII.GetString(data, 0, 4) == "OggS")
            {
                int headerStart = 27 + data[26];
                if (headerStart + 16 > data.Length || data[headerStart] != 1 || Encoding.ASCII.GetString(data, headerStart + 1, 6) != "vorbis")
                {
                    return null;
                }
                int ch = data[headerStart + 11];
                int rate = BitConverter.ToInt32(data, headerStart + 12);
                long granule = 0;
                for (int p = data.Length - 27; p >= 0; p--)
                {
                    if (data[p] == (byte)'O' && data[p + 1] == (byte)'g' && data[p + 2] == (byte)'g' && data[p + 3] == (byte)'S')
                    {
                        granule = BitConverter.ToInt64(data, p + 6);
                        break;
                    }
                }
                return Create(name, (int)Math.Max(0, granule), ch, rate, false);
            }
            return null;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public sealed class PlayRecord
        {
            public AudioSource Source;
            public AudioClip Clip;
            public float Volume;
            public float Pitch;
            public bool OneShot;
            public float Time;
        }

        private static readonly List<PlayRecord> s_PlayLog = new List<PlayRecord>();
        private float m_PlayingUntil = -1f;
        private float m_OneShotsUntil = -1f;
        private bool m_Looping;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        // Stand-in only: the last plays of every source, oldest first (at most 200 are kept).
        public static PlayRecord[] PlayLog
        {
            get
            {
                lock (s_PlayLog)
                {
                    return s_PlayLog.ToArray();
                }
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return false;
                }
                return m_Looping || Time.time < m_PlayingUntil || Time.time < m_OneShotsUntil;
            }
        }

        private void OnEnable()
        {
            if (playOnAwake && clip != null)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            m_Looping = false;
            m_PlayingUntil = -1f;
            m_OneShotsUntil = -1f;
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled)
            {
                return;
            }
            m_Looping = loop;
            m_PlayingUntil = Time.time + clip.length;
            Record(clip, volume, false);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled)
            {
                return;
            }
            m_OneShotsUntil = Math.Max(m_OneShotsUntil, Time.time + clip.length);
            Record(clip, volume * volumeScale, true);
        }

        private void Record(AudioClip c, float v, bool oneShot)
        {
            lock (s_PlayLog)
            {
                s_PlayLog.Add(new PlayRecord { Source = this, Clip = c, Volume = v, Pitch = pitch, OneShot = oneShot, Time = Time.time });
                if (s_PlayLog.Count > 200)
                {
                    s_PlayLog.RemoveAt(0);
                }
            }
        }
    }

    // The old loader; it fetches on a worker thread, so a caller may spin on isDone.
    public sealed class WWW : IDisposable
    {
        private readonly Networking.UnityWebRequest m_Request;

        public WWW(string url)
        {
            this.url = url;
            m_Request = Networking.UnityWebRequest.Get(url);
            m_Request.StartTransfer();
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return m_Request.m_Finished; }
        }

        public AudioClip GetAudioClip()
        {
            return AudioClip.FromFileData(Path.GetFileNameWithoutExtension(url), m_Request.downloadHandler.data, AudioType.UNKNOWN);
        }

        public void Dispose()
        {
            m_Request.Dispose();
        }
    }
}
