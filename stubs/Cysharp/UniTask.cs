// Stand-in for UniTask (Cysharp.Threading.Tasks): SwitchToMainThread continues on the engine's main-thread queue.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask
    {
        public static SwitchToMainThreadAwaitable SwitchToMainThread()
        {
            return new SwitchToMainThreadAwaitable();
        }
    }

    public readonly struct SwitchToMainThreadAwaitable
    {
        public Awaiter GetAwaiter()
        {
            return new Awaiter();
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            // Already on the main thread: the code after the await goes on at once.
            public bool IsCompleted
            {
                get { return EngineLoop.IsMainThread; }
            }

            public void GetResult()
            {
            }

            public void OnCompleted(Action continuation)
            {
                EngineLoop.RunOnMainThread(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                EngineLoop.RunOnMainThread(continuation);
            }
        }
    }
}
