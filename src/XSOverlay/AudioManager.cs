/*
 * Plays short sounds through a fixed pool of child AudioSources, which Awake builds once and the
 * static Instance shares. A clip can come from Resources, or from StreamingAssets through a load
 * that waits until it is done. It can also come from a path: the coroutine PlaySound loads that as
 * Ogg Vorbis and hands it to the clip overload of PlaySound. Each play takes the first idle source
 * in the pool and sets it up as either 2D sound or positioned 3D sound.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace XSOverlay
{
    public class AudioManager : MonoBehaviour
    {
        // Singleton pattern to ensure only one instance of AudioManager
        public static AudioManager Instance;

        /// <summary>
        /// One source per child object; the order of this list decides which idle source is picked
        /// first.
        /// </summary>
        private List<AudioSource> AudioSourcePool;

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }

            // Initialize the AudioSource pool
            AudioSourcePool = new List<AudioSource>();
            // _maxAudioSources is read only here, so changing it after Awake does not resize the
            // pool.
            for (int i = 0; i < _maxAudioSources; i++)
            {
                GameObject audioSourceObject = new GameObject("PooledAudioSource_" + i);
                audioSourceObject.transform.SetParent(transform);
                AudioSource newSource = audioSourceObject.AddComponent<AudioSource>();
                // Sources stay silent until PlaySound assigns a clip and calls Play.
                newSource.playOnAwake = false;
                newSource.loop = false;
                AudioSourcePool.Add(newSource);
            }
        }

        // Function to load an AudioClip from Resources
        public AudioClip LoadAudioClip(string path)
        {
            return Resources.Load<AudioClip>(path);
        }

        // Function to load sound from StreamingAssets
        public AudioClip LoadAudioClipFromStreamingAssets(string fileName)
        {
            // fileName is taken relative to the StreamingAssets folder.
            string filePath = Path.Combine(Application.streamingAssetsPath, fileName);
            using WWW www = new WWW("file://" + filePath);
            // Wait for the load to complete
            while (!www.isDone) { }
            return www.GetAudioClip();
        }


        /// <summary>
        /// Play a sound at a specific point.
        /// </summary>
        /// <param name="clip">Audio clip to play.</param>
        /// <param name="volume">volume setting (0-1)</param>
        /// <param name="spatialized">if sound is spatialized (3d)</param>
        /// <param name="position">position to start the source.</param>
        /// <param name="minDistance">minimum attenuation distance.</param>
        /// <param name="maxDistance">maximum attenuation distance.</param>
        public void PlaySound(AudioClip clip, float volume = 1f, bool spatialized = false, Vector3 position = default, float minDistance = 1f, float maxDistance = 20f)
        {
            // A source counts as free once its clip has finished; with all sources busy this
            // returns null.
            AudioSource source = AudioSourcePool.Find(source => !source.isPlaying);

            if (source != null)
            {
                source.clip = clip;
                source.volume = volume;
                // A spatialBlend of 1 makes the source fully 3D, and 0 makes it plain 2D sound
                // that ignores distance.
                source.spatialBlend = spatialized ? 1f : 0f;

                if (spatialized)
                {
                    source.transform.position = position;
                    source.minDistance = minDistance;
                    source.maxDistance = maxDistance;
                }
                else
                {
                    source.transform.position = Vector3.zero;
                }

                source.Play();
            }
            else
            {
                // The sound is dropped here rather than queued.
                Debug.LogWarning("No available audio sources in the pool!");
            }
        }

        /// <summary>
        /// Default pool size; a value set in the Inspector replaces it before Awake runs.
        /// </summary>
        public int _maxAudioSources = 32;

        // Method to play a sound from a file path
        public void PlaySoundFromFile(string filePath, float volume = 1f, bool spatialized = false, Vector3 position = default, float minDistance = 1f, float maxDistance = 20f)
        {
            XSTools.log($"Playing sound from file: {filePath}");
            // Because filePath is a string, this resolves to the private coroutine overload of
            // PlaySound.
            StartCoroutine(PlaySound(filePath, volume, spatialized, position, minDistance, maxDistance));
        }

        IEnumerator PlaySound(string path, float volume = 1f, bool spatialized = false, Vector3 position = default, float minDistance = 1f, float maxDistance = 20f)
        {
            // The file is decoded as Ogg Vorbis whatever its extension.
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.OGGVORBIS))
            {
                yield return www.SendWebRequest();

                // On a failed request only the error is logged and nothing plays.
                if (www.isHttpError || www.isNetworkError)
                {
                    XSTools.log(www.error);
                }
                else
                {
                    if (www.isDone)
                    {
                        AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                        if (clip == null)
                        {
                            XSTools.log($"Failed to load audio clip from path: {path}");
                            yield break;
                        }
                        // Passing an AudioClip selects the pooled overload, so this play obeys the
                        // same pool limit.
                        PlaySound(clip, volume, spatialized, position, minDistance, maxDistance);
                    }
                }
            }
        }
    }
}
