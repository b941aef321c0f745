// Stand-in for the SteamVR plugin's input system: actions and action sets by name, their state set from outside (player or tests).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    /// <summary>
    /// Actions and action sets are made on first request and kept under their path, and their state
    /// changes only through SetState or SetAxis, whereas the SteamVR plugin takes its actions from
    /// its generated list, gives null for an unknown one and reads state from the runtime; this
    /// source enum also holds only four of the plugin's sources.
    /// </summary>
    public enum SteamVR_Input_Sources
    {
        Any,
        LeftHand,
        RightHand,
        Head
    }

    public static class SteamVR_Input
    {
        static readonly Dictionary<string, SteamVR_Action> actions = new Dictionary<string, SteamVR_Action>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, SteamVR_ActionSet> actionSets = new Dictionary<string, SteamVR_ActionSet>(StringComparer.OrdinalIgnoreCase);

        // Created on first request and kept, so every caller of a name shares one action.
        public static T GetAction<T>(string actionSetName, string actionName) where T : SteamVR_Action, new()
        {
            string path = "/actions/" + actionSetName + "/in/" + actionName;
            lock (actions)
            {
                if (!actions.TryGetValue(path, out SteamVR_Action action))
                {
                    action = new T { fullPath = path };
                    actions.Add(path, action);
                }
                return action as T;
            }
        }

        public static SteamVR_ActionSet GetActionSet(string actionSetName)
        {
            string path = "/actions/" + actionSetName;
            lock (actionSets)
            {
                if (!actionSets.TryGetValue(path, out SteamVR_ActionSet set))
                {
                    set = new SteamVR_ActionSet { fullPath = path };
                    actionSets.Add(path, set);
                }
                return set;
            }
        }

        /// <summary>
        /// Only logs in this stub; the plugin opens the SteamVR binding interface.
        /// </summary>
        public static void OpenBindingUI(SteamVR_ActionSet actionSetToEdit = null, SteamVR_Input_Sources deviceBindingToEdit = SteamVR_Input_Sources.Any)
        {
            Debug.Log("[SteamVR] Opening the binding UI for " + (actionSetToEdit != null ? actionSetToEdit.fullPath : "all action sets") + ", source " + deviceBindingToEdit);
        }

    }

    public class SteamVR_ActionSet
    {
        public string fullPath { get; internal set; }
        public int ActivePriority { get; private set; }

        /// <summary>
        /// Keeps the priority only: the source and disableAllOtherActionSets are ignored here,
        /// while the plugin applies both.
        /// </summary>
        public void Activate(SteamVR_Input_Sources activateForSource = SteamVR_Input_Sources.Any, int priority = 0, bool disableAllOtherActionSets = false)
        {
            ActivePriority = priority;
            Debug.Log("[SteamVR] Action set " + fullPath + " active for " + activateForSource + " with priority " + priority);
        }
    }

    public abstract class SteamVR_Action
    {
        public string fullPath { get; internal set; }
    }

    // One state per input source; Any follows the source that changed last.
    public abstract class SteamVR_Action<TSource> : SteamVR_Action where TSource : new()
    {
        readonly Dictionary<SteamVR_Input_Sources, TSource> sources = new Dictionary<SteamVR_Input_Sources, TSource>();

        public TSource this[SteamVR_Input_Sources inputSource]
        {
            get
            {
                lock (sources)
                {
                    if (!sources.TryGetValue(inputSource, out TSource source))
                    {
                        source = new TSource();
                        sources.Add(inputSource, source);
                    }
                    return source;
                }
            }
        }

        internal IEnumerable<SteamVR_Input_Sources> Sources
        {
            get
            {
                lock (sources)
                {
                    return new List<SteamVR_Input_Sources>(sources.Keys);
                }
            }
        }
    }

    public class SteamVR_Action_Boolean_Source
    {
        public bool state { get; internal set; }
        internal SteamVR_Action_Boolean.StateDownHandler onStateDown;
    }

    public class SteamVR_Action_Boolean : SteamVR_Action<SteamVR_Action_Boolean_Source>
    {
        public delegate void StateDownHandler(SteamVR_Action_Boolean fromAction, SteamVR_Input_Sources fromSource);

        public bool GetState(SteamVR_Input_Sources inputSource)
        {
            return this[inputSource].state;
        }

        public void AddOnStateDownListener(StateDownHandler functionToCall, SteamVR_Input_Sources inputSource)
        {
            this[inputSource].onStateDown += functionToCall;
        }

        // Set from outside (player or tests): fires the listeners of the source, and of Any when
        // the state of any source taken together changes.
        public void SetState(SteamVR_Input_Sources inputSource, bool state)
        {
            Apply(inputSource, state);
            if (inputSource == SteamVR_Input_Sources.Any)
                return;

            bool any = false;
            foreach (SteamVR_Input_Sources source in Sources)
            {
                if (source != SteamVR_Input_Sources.Any && this[source].state)
                    any = true;
            }
            Apply(SteamVR_Input_Sources.Any, any);
        }

        void Apply(SteamVR_Input_Sources inputSource, bool state)
        {
            SteamVR_Action_Boolean_Source source = this[inputSource];
            if (source.state == state)
                return;

            source.state = state;
            if (state)
                source.onStateDown?.Invoke(this, inputSource);
        }
    }

    public class SteamVR_Action_Single_Source
    {
        public float axis { get; internal set; }
    }

    public class SteamVR_Action_Single : SteamVR_Action<SteamVR_Action_Single_Source>
    {
        public void SetAxis(SteamVR_Input_Sources inputSource, float axis)
        {
            this[inputSource].axis = axis;
            if (inputSource != SteamVR_Input_Sources.Any)
                this[SteamVR_Input_Sources.Any].axis = axis;
        }
    }

    public class SteamVR_Action_Vector2_Source
    {
        public Vector2 axis { get; internal set; }
    }

    public class SteamVR_Action_Vector2 : SteamVR_Action<SteamVR_Action_Vector2_Source>
    {
        public Vector2 GetAxis(SteamVR_Input_Sources inputSource)
        {
            return this[inputSource].axis;
        }

        public void SetAxis(SteamVR_Input_Sources inputSource, Vector2 axis)
        {
            this[inputSource].axis = axis;
            if (inputSource != SteamVR_Input_Sources.Any)
                this[SteamVR_Input_Sources.Any].axis = axis;
        }
    }
}
