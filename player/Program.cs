// The host's part of the engine: sets the data paths, builds the scene and runs the frame loop
// until Ctrl+C, SIGTERM or Application.Quit.
using System;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        const float FrameSeconds = 1f / 60f;

        public static int Main(string[] args)
        {
            int i = Array.IndexOf(args, "-persistentDataPath");
            Scene.SetPaths(i >= 0 && i + 1 < args.Length ? args[i + 1] : null);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            Application.QuitRequested += stop.Set;

            Scene.Build();
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!stop.IsSet)
            {
                double now = clock.Elapsed.TotalSeconds;
                EngineLoop.Frame((float)(now - last));
                last = now;
                double wait = FrameSeconds - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0)
                {
                    stop.Wait(TimeSpan.FromSeconds(wait));
                }
            }
            Debug.Log("Player stopping.");
            EngineLoop.Quit();
            // The engine's player ends the process whatever threads the program left running.
            Environment.Exit(0);
            return 0;
        }
    }
}
