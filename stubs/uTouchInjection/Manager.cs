// Stand-in for the Windows touch injection library: touch pointers keep their position and touch state, logged.
using System.Collections.Generic;
using UnityEngine;

namespace uTouchInjection
{
    public static class Manager
    {
        private static readonly Dictionary<int, Pointer> pointers = new Dictionary<int, Pointer>();

        // The same pointer object for the same index, so tests can read the state the program left.
        public static Pointer GetPointer(int index)
        {
            lock (pointers)
            {
                if (!pointers.TryGetValue(index, out Pointer pointer))
                {
                    pointer = new Pointer(index);
                    pointers.Add(index, pointer);
                }
                return pointer;
            }
        }
    }

    public class Pointer
    {
        public int id { get; }
        public Vector2 position { get; set; }
        public bool isTouching { get; private set; }

        public Pointer(int id)
        {
            this.id = id;
        }

        public void Touch()
        {
            isTouching = true;
            Debug.Log($"[uTouchInjection] Pointer {id} touch at {position.x},{position.y}");
        }

        public void Release()
        {
            isTouching = false;
            Debug.Log($"[uTouchInjection] Pointer {id} release at {position.x},{position.y}");
        }
    }
}
