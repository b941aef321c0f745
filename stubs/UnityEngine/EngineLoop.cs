// Stand-in for the game engine's player loop: lifecycle messages, frame phases, coroutines, Invoke, destroys, main-thread queue.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public MethodInfo Method;
            public string MethodName;
            public float Time;
            public float Rate;
        }

        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly object s_Lock = new object();
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Transform> s_Roots = new List<Transform>();
        private static readonly List<Object> s_OtherObjects = new List<Object>();
        private static readonly List<Component> s_Components = new List<Component>();
        private static readonly List<Component> s_StartPending = new List<Component>();
        private static readonly List<Object> s_DestroyPending = new List<Object>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly ConcurrentQueue<Action> s_MainThreadQueue = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_MethodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        private static float s_FixedAccumulator;

        public static bool IsMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == s_MainThreadId; }
        }

        public static void RunOnMainThread(Action action)
        {
            if (action != null)
            {
                s_MainThreadQueue.Enqueue(action);
            }
        }

        // One frame of the engine: main-thread queue, Start, FixedUpdate steps, Update, Invoke,
        // coroutines, LateUpdate, then the destroys of this frame.
        public static void Frame(float deltaTime)
        {
            // Whichever thread calls Frame becomes the main thread for IsMainThread, so the main
            // thread can change from one frame to the next.
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            Time.Advance(deltaTime);

            int queued = s_MainThreadQueue.Count;
            for (int i = 0; i < queued && s_MainThreadQueue.TryDequeue(out Action action); i++)
            {
                Call(action);
            }

            RunStarts();

            s_FixedAccumulator += Time.deltaTime;
            int steps = 0;
            // Catch-up is capped at ten fixed steps per frame, and any remainder is dropped. Unity
            // instead bounds catch-up through Time.maximumDeltaTime.
            while (s_FixedAccumulator >= Time.fixedDeltaTime && steps < 10)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.BeginFixedStep();
                SendToStarted("FixedUpdate");
                Time.EndFixedStep();
            }
            if (steps == 10)
            {
                s_FixedAccumulator = 0f;
            }

            SendToStarted("Update");
            RunInvokes();
            RunCoroutines();
            SendToStarted("LateUpdate");
            ProcessDestroys();
        }

        // OnApplicationQuit on every component of an active object, then OnDisable/OnDestroy of everything.
        public static void Quit()
        {
            // The player is leaving play: callbacks that ask isPlaying during quit see false.
            Application.isPlaying = false;
            foreach (Component c in s_Components.ToArray())
            {
                if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy)
                {
                    Message(c, "OnApplicationQuit");
                }
            }
            foreach (Transform root in s_Roots.ToArray())
            {
                DestroyNow(root.m_GameObject);
            }
            foreach (Object o in s_OtherObjects.ToArray())
            {
                DestroyNow(o);
            }
            s_DestroyPending.Clear();
            s_Invokes.Clear();
            s_Coroutines.Clear();
            while (s_MainThreadQueue.TryDequeue(out _))
            {
            }
        }

        private static void RunStarts()
        {
            while (true)
            {
                Component[] pending = s_StartPending.ToArray();
                bool ran = false;
                foreach (Component c in pending)
                {
                    if (c.m_Destroyed || c.m_Started)
                    {
                        RemoveRef(s_StartPending, c);
                        continue;
                    }
                    if (!IsActiveAndEnabled(c))
                    {
                        continue;
                    }
                    RemoveRef(s_StartPending, c);
                    c.m_Started = true;
                    ran = true;
                    object result = Message(c, "Start");
                    if (result is IEnumerator routine && c is MonoBehaviour mb && IsActiveAndEnabled(mb))
                    {
                        Coroutine.Start(mb, routine);
                    }
                }
                if (!ran)
                {
                    return;
                }
            }
        }

        private static void SendToStarted(string message)
        {
            foreach (Component c in s_Components.ToArray())
            {
                if (c.m_Started && !c.m_Destroyed && IsActiveAndEnabled(c))
                {
                    Message(c, message);
                }
            }
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e) || e.Time > Time.time)
                {
                    continue;
                }
                if (!Object.IsAlive(e.Owner))
                {
                    s_Invokes.Remove(e);
                    continue;
                }
                if (e.Rate > 0f)
                {
                    e.Time += e.Rate;
                }
                else
                {
                    s_Invokes.Remove(e);
                }
                Call(e.Owner, e.Method);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (!c.m_Done && c.IsReady())
                {
                    c.Step();
                }
            }
        }

        private static void ProcessDestroys()
        {
            int guard = 0;
            while (s_DestroyPending.Count > 0 && guard++ < 100)
            {
                Object[] pending = s_DestroyPending.ToArray();
                s_DestroyPending.Clear();
                foreach (Object o in pending)
                {
                    DestroyNow(o);
                }
            }
        }

        // Removes by reference: a destroyed Object equals every other destroyed Object, as in the engine.
        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0)
            {
                list.RemoveAt(i);
            }
        }

        internal static bool IsActiveAndEnabled(Component c)
        {
            if (c.m_GameObject == null || !c.m_GameObject.activeInHierarchy)
            {
                return false;
            }
            return !(c is Behaviour b) || b.m_Enabled;
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            lock (s_MethodCache)
            {
                if (s_MethodCache.TryGetValue((type, name, parameterCount), out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(AnyInstance))
                    {
                        if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                s_MethodCache[(type, name, parameterCount)] = found;
                return found;
            }
        }

        // Calls a parameterless message on an object if its type declares it; logs what it throws.
        internal static object Message(Object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            return m == null ? null : Call(target, m);
        }

        private static object Call(object target, MethodInfo m)
        {
            try
            {
                object result = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is Task task)
                {
                    task.ContinueWith(t => Debug.LogException(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
                }
                return result;
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
                return null;
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Register(Object o)
        {
            lock (s_Lock)
            {
                if (o is GameObject go)
                {
                    s_GameObjects.Add(go);
                    if (go.transform.m_Parent == null)
                    {
                        s_Roots.Add(go.transform);
                    }
                }
                else
                {
                    s_OtherObjects.Add(o);
                }
            }
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            GameObject[] all;
            lock (s_Lock)
            {
                all = s_GameObjects.ToArray();
            }
            return all;
        }

        // The roots of the scene; objects kept with DontDestroyOnLoad live outside it, as in the engine.
        internal static GameObject[] RootGameObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (Transform t in s_Roots)
            {
                if (!t.m_GameObject.m_DontDestroyOnLoad)
                {
                    list.Add(t.m_GameObject);
                }
            }
            return list.ToArray();
        }

        internal static int RootIndex(Transform t)
        {
            return s_Roots.FindIndex(x => ReferenceEquals(x, t));
        }

        internal static void AddRoot(Transform t)
        {
            if (!t.m_GameObject.m_Destroyed && s_GameObjects.Contains(t.m_GameObject))
            {
                s_Roots.Add(t);
            }
        }

        internal static void RemoveRoot(Transform t)
        {
            RemoveRef(s_Roots, t);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            if (type == typeof(GameObject))
            {
                foreach (GameObject go in LiveGameObjects())
                {
                    if (includeInactive || go.activeInHierarchy)
                    {
                        found.Add(go);
                    }
                }
                return found;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in LiveGameObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy)
                    {
                        continue;
                    }
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                        {
                            found.Add(c);
                        }
                    }
                }
            }
            lock (s_Lock)
            {
                foreach (Object o in s_OtherObjects)
                {
                    if (type.IsInstanceOfType(o) && !o.m_Destroyed)
                    {
                        found.Add(o);
                    }
                }
            }
            return found;
        }

        internal static void ComponentAdded(Component c)
        {
            s_Components.Add(c);
            s_StartPending.Add(c);
            if (c.m_GameObject.activeInHierarchy)
            {
                Awake(c);
                Enable(c);
            }
        }

        private static void Awake(Component c)
        {
            if (!c.m_Awoken && !c.m_Destroyed)
            {
                c.m_Awoken = true;
                Message(c, "Awake");
            }
        }

        private static void Enable(Component c)
        {
            if (!c.m_OnEnableCalled && !c.m_Destroyed && IsActiveAndEnabled(c))
            {
                c.m_OnEnableCalled = true;
                if (!c.m_Started && !s_StartPending.Contains(c))
                {
                    s_StartPending.Add(c);
                }
                Message(c, "OnEnable");
            }
        }

        private static void Disable(Component c)
        {
            if (c.m_OnEnableCalled)
            {
                c.m_OnEnableCalled = false;
                Message(c, "OnDisable");
            }
        }

        internal static void UpdateEnabledState(Behaviour b)
        {
            if (b.m_GameObject == null || b.m_Destroyed)
            {
                return;
            }
            if (b.m_Enabled)
            {
                if (b.m_GameObject.activeInHierarchy)
                {
                    Awake(b);
                    Enable(b);
                }
            }
            else
            {
                Disable(b);
            }
        }

        // Runs Awake/OnEnable or OnDisable through a subtree whose activeInHierarchy may have changed.
        internal static void HierarchyActivationChanged(Transform t, bool wasActive)
        {
            bool now = t.m_GameObject.activeInHierarchy;
            if (now == wasActive)
            {
                return;
            }
            if (now)
            {
                Activate(t);
            }
            else
            {
                Deactivate(t);
            }
        }

        private static void Activate(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (!go.activeInHierarchy || go.m_Destroyed)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    Awake(c);
                    Enable(c);
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                Activate(child);
            }
        }

        private static void Deactivate(Transform t)
        {
            foreach (Component c in t.m_GameObject.m_Components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                Deactivate(child);
            }
        }

        internal static Component ReplaceWithRectTransform(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            rt.m_Children.AddRange(old.m_Children);
            foreach (Transform child in rt.m_Children)
            {
                child.m_Parent = rt;
            }
            if (old.m_Parent != null)
            {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.FindIndex(x => ReferenceEquals(x, old))] = rt;
            }
            else
            {
                int i = s_Roots.FindIndex(x => ReferenceEquals(x, old));
                if (i >= 0)
                {
                    s_Roots[i] = rt;
                }
            }
            go.m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (!obj.m_DestroyPending)
            {
                obj.m_DestroyPending = true;
                s_DestroyPending.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go.transform);
                }
                DestroyTree(go.transform);
                Transform tr = go.transform;
                if (tr.m_Parent != null)
                {
                    RemoveRef(tr.m_Parent.m_Children, tr);
                }
                RemoveRef(s_Roots, tr);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    return;
                }
                Disable(c);
                if (c.m_Awoken)
                {
                    Message(c, "OnDestroy");
                }
                ForgetComponent(c);
                if (c.m_GameObject != null)
                {
                    RemoveRef(c.m_GameObject.m_Components, c);
                }
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Message(obj, "OnDisable");
                    Message(obj, "OnDestroy");
                }
                obj.m_Destroyed = true;
                lock (s_Lock)
                {
                    RemoveRef(s_OtherObjects, obj);
                }
            }
        }

        private static void DestroyTree(Transform t)
        {
            GameObject go = t.m_GameObject;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Awoken && !c.m_Destroyed && !(c is Transform))
                {
                    Message(c, "OnDestroy");
                }
            }
            foreach (Transform child in t.m_Children.ToArray())
            {
                DestroyTree(child);
            }
            foreach (Component c in go.m_Components)
            {
                ForgetComponent(c);
            }
            go.m_Destroyed = true;
            lock (s_Lock)
            {
                RemoveRef(s_GameObjects, go);
            }
        }

        private static void ForgetComponent(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                CancelInvokes(mb, null);
            }
            RemoveRef(s_Components, c);
            RemoveRef(s_StartPending, c);
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float rate)
        {
            MethodInfo m = FindMethod(owner.GetType(), methodName, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { Owner = owner, Method = m, MethodName = methodName, Time = Time.time + Math.Max(0f, time), Rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            s_Invokes.RemoveAll(e => e.Owner == (object)owner && (methodName == null || e.MethodName == methodName));
        }

        // Brings a freshly cloned hierarchy to life: registers it, then Awake/OnEnable where active.
        internal static void ClonedHierarchyReady(Transform root)
        {
            RegisterTree(root);
            if (root.m_Parent == null)
            {
                s_Roots.Add(root);
            }
            Activate(root);
        }

        private static void RegisterTree(Transform t)
        {
            lock (s_Lock)
            {
                s_GameObjects.Add(t.m_GameObject);
            }
            foreach (Component c in t.m_GameObject.m_Components)
            {
                if (!(c is Transform))
                {
                    s_Components.Add(c);
                    s_StartPending.Add(c);
                }
            }
            foreach (Transform child in t.m_Children)
            {
                RegisterTree(child);
            }
        }

        // Destroys every object of the scene that is not kept across loads (used when scene 0 is loaded again).
        internal static void UnloadScene()
        {
            foreach (Transform root in s_Roots.ToArray())
            {
                if (!root.m_GameObject.m_DontDestroyOnLoad)
                {
                    ScheduleDestroy(root.m_GameObject);
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
        }

        // Marks the operation done on the main thread, between frames' callbacks.
        internal void SetDone()
        {
            EngineLoop.RunOnMainThread(() => m_IsDone = true);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        private object m_Wait;
        private double m_ResumeTime;
        private int m_LastStepFrame = -1;
        private Coroutine m_Waiter;
        private bool m_Stepping;

        private Coroutine()
        {
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
            owner.m_Coroutines.Add(c);
            EngineLoop.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        internal void Stop()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            EngineLoop.s_Coroutines.Remove(this);
            if (m_Wait is Coroutine child && child.m_Waiter == this)
            {
                child.Stop();
            }
        }

        internal bool IsReady()
        {
            if (m_LastStepFrame == Time.frameCount)
            {
                return false;
            }
            if (m_Wait is WaitForSeconds)
            {
                return Time.timeAsDouble >= m_ResumeTime;
            }
            if (m_Wait is Coroutine c)
            {
                return c.m_Done;
            }
            if (m_Wait is AsyncOperation op)
            {
                return op.isDone;
            }
            return true;
        }

        internal void Step()
        {
            m_Stepping = true;
            try
            {
                StepLoop();
            }
            finally
            {
                m_Stepping = false;
            }
        }

        private void StepLoop()
        {
            while (!m_Done)
            {
                m_LastStepFrame = Time.frameCount;
                bool more;
                try
                {
                    more = m_Routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    more = false;
                }
                if (m_Done)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }
                m_Wait = m_Routine.Current;
                if (m_Wait is WaitForSeconds w)
                {
                    m_ResumeTime = Time.timeAsDouble + w.m_Seconds;
                }
                else if (m_Wait is IEnumerator nested)
                {
                    Coroutine child = new Coroutine { m_Owner = m_Owner, m_Routine = nested, m_Waiter = this };
                    m_Owner.m_Coroutines.Add(child);
                    EngineLoop.s_Coroutines.Add(child);
                    m_Wait = child;
                    child.Step();
                }
                if (m_Wait is Coroutine waited && !waited.m_Done)
                {
                    if (waited.m_Waiter == null)
                    {
                        waited.m_Waiter = this;
                    }
                    return;
                }
                if (!(m_Wait is Coroutine))
                {
                    return;
                }
            }
        }

        private void Finish()
        {
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            EngineLoop.s_Coroutines.Remove(this);
            Coroutine waiter = m_Waiter;
            if (waiter != null && !waiter.m_Done && waiter.m_Wait == this && !waiter.m_Stepping)
            {
                waiter.Step();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Every Scene value gives the roots of the one scene, including default(Scene). In Unity,
        /// a default Scene is not valid.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            return EngineLoop.RootGameObjects();
        }
    }

    // The player builds one scene, build index 0; there are no others.
    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene();
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex != 0)
            {
                Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            // This only schedules the destroy of the non-kept roots at the end of the frame. Unity
            // would also load the scene's objects again; nothing is rebuilt here.
            EngineLoop.UnloadScene();
        }
    }
}

namespace UnityEngine.Windows.WebCam
{
}

namespace UnityEngine.Serialization
{
}
