using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Tests
{
    // One scene per test process, built by the player's own code on a fresh persistentDataPath.
    public sealed class SceneFixture
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "overlay-tests-" + Guid.NewGuid().ToString("N"));

        public SceneFixture()
        {
            Player.Scene.SetPaths(DataPath);
            Player.Scene.Build();
            Frames(30);
        }

        // Runs engine frames of 1/60 s, in real time so that the program's threads and servers keep up.
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Frame(1f / 60f);
                Thread.Sleep(5);
            }
        }

        // Runs frames until the condition holds or the seconds have passed.
        public bool FramesUntil(Func<bool> condition, float seconds = 5f)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Frames(1);
            }
            return true;
        }
    }

    [CollectionDefinition("Scene")]
    public class SceneCollection : ICollectionFixture<SceneFixture>
    {
    }
}
