// Stand-in for the Unity player loop. Not a Unity API: the host and the tests call Frame() to
// advance time by one fixed step; it calls Start, FixedUpdate, the physics contacts, the
// navigation agents' walk, Update, LateUpdate, OnGUI, resumes coroutines, fires Invokes and carries out
// Destroy, in Unity's order. It also keeps the scene's objects and the project's layer table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<Object> assets = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();

        class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Time;
            public float Repeat;
        }

        /// <summary>Seconds of game time one frame advances (before Time.timeScale).</summary>
        public static float FrameTime = 0.02f;

        /// <summary>The project's layer table (Unity keeps it in the project settings).</summary>
        public static readonly string[] LayerNames = new string[32];

        /// <summary>Raised for every Debug message: its type and text.</summary>
        public static event Action<LogType, string> Logged;

        internal static void RaiseLogged(LogType type, string message) { Logged?.Invoke(type, message); }

        /// <summary>A prefab: a GameObject that is an asset, not in the scene, to be Instantiated.</summary>
        public static GameObject CreatePrefab(string name) { return new GameObject(name, true); }

        /// <summary>Destroys every object and clears time, input and the queues.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToList())
                if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            gameObjects.Clear();
            assets.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            invokes.Clear();
            Time.Restart();
            Input.Restart();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Frame()
        {
            Input.BeginFrame();
            Time.BeginFrame(FrameTime);
            RunStarts();
            while (Time.NextFixedStep())
            {
                Broadcast("FixedUpdate");
                Physics.Contacts();
                Resume(c => c.WaitKind == Coroutine.Wait.FixedUpdate);
                Time.EndFixedStep();
            }
            AI.NavMeshAgent.MoveAll();
            Broadcast("Update");
            Resume(c => c.WaitKind == Coroutine.Wait.Frame && c.ResumeFrame <= Time.frameCount
                || c.WaitKind == Coroutine.Wait.Seconds && c.ResumeTime <= Time.time
                || c.WaitKind == Coroutine.Wait.Realtime && c.ResumeTime <= Time.unscaledTime
                || c.WaitKind == Coroutine.Wait.Routine && c.Inner.Done);
            RunInvokes();
            Broadcast("LateUpdate");
            foreach (var key in Input.KeysDown)
                GUIEvent(new Event { type = EventType.KeyDown, keyCode = key });
            GUIEvent(new Event { type = EventType.Repaint });
            foreach (var entry in pendingDestroys.ToList())
                if (entry.Value <= Time.time)
                {
                    pendingDestroys.Remove(entry);
                    DestroyNow(entry.Key);
                }
            Resume(c => c.WaitKind == Coroutine.Wait.EndOfFrame);
        }

        // OnGUI, once for each event: a key that went down this frame, then the repaint.
        static void GUIEvent(Event e)
        {
            Event.current = e;
            Broadcast("OnGUI");
            Event.current = null;
        }

        internal static void Register(GameObject go) { gameObjects.Add(go); }
        internal static void RegisterAsset(Object asset) { assets.Add(asset); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in gameObjects.ToList())
            {
                if (go.destroyed || go.isAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToList())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (var asset in assets.ToList())
                if (!asset.destroyed && type.IsInstanceOfType(asset)) yield return asset;
        }

        static IEnumerable<MonoBehaviour> LiveBehaviours()
        {
            foreach (var go in gameObjects.ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        if (c is MonoBehaviour b && b.enabled && !b.destroyed && b.gameObject == go && go.activeInHierarchy)
                            yield return b;
        }

        static void RunStarts()
        {
            foreach (var b in LiveBehaviours())
                if (b.awoken && !b.started)
                {
                    b.started = true;
                    if (Messages.Call(b, "Start", null) is IEnumerator routine)
                        b.StartCoroutine(routine);
                }
        }

        static void Broadcast(string message)
        {
            foreach (var b in LiveBehaviours())
                if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                    Messages.Call(b, message, null);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour)) { c.awoken = true; return; }
            if (!c.awoken)
            {
                c.awoken = true;
                Messages.Call(c, "Awake", null);
            }
            if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy)
                Messages.Call(c, "OnEnable", null);
        }

        internal static void Activate(GameObject root)
        {
            foreach (var go in root.SelfAndDescendants(false).ToList())
                foreach (var c in go.components.ToList())
                    if (!c.destroyed && go.activeInHierarchy) Wake(c);
        }

        static IEnumerable<GameObject> ActiveBelow(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    foreach (var g in ActiveBelow(child.gameObject))
                        yield return g;
        }

        static void Deactivate(GameObject root)
        {
            foreach (var go in ActiveBelow(root).ToList())
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour b && !b.destroyed)
                    {
                        StopAllCoroutines(b);
                        if (b.enabled && b.awoken) Messages.Call(b, "OnDisable", null);
                    }
        }

        internal static void ActivationChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after) return;
            if (after) Activate(go);
            else Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else if (b.awoken) Messages.Call(b, "OnDisable", null);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                var all = go.SelfAndDescendants(true).ToList();
                if (active) Deactivate(go);
                foreach (var g in all)
                    foreach (var c in g.components.ToList())
                        if (c is MonoBehaviour && c.awoken && !c.destroyed) Messages.Call(c, "OnDestroy", null);
                foreach (var g in all)
                {
                    foreach (var c in g.components) Forget(c);
                    g.destroyed = true;
                    gameObjects.Remove(g);
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + ((Transform)obj).name + "'.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && c.gameObject.activeInHierarchy && b.enabled && b.awoken)
                    Messages.Call(c, "OnDisable", null);
                if (c is MonoBehaviour && c.awoken) Messages.Call(c, "OnDestroy", null);
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                Messages.Call(obj, "OnDestroy", null);
                obj.destroyed = true;
                assets.Remove(obj);
            }
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b)
            {
                StopAllCoroutines(b);
                invokes.RemoveAll(i => i.Owner == (object)b);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.Where(ready).ToList())
                if (!c.Done) Step(c);
        }

        static void Step(Coroutine c)
        {
            try
            {
                c.Step();
            }
            catch (Exception e)
            {
                c.Done = true;
                Debug.LogException(e);
            }
            if (c.Done) coroutines.Remove(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner && c == routine).ToList())
            {
                c.Done = true;
                coroutines.Remove(c);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner).ToList())
            {
                c.Done = true;
                coroutines.Remove(c);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + delay, Repeat = repeat });
        }

        static void RunInvokes()
        {
            foreach (var entry in invokes.OrderBy(i => i.Time).ToList())
            {
                if (entry.Time > Time.time || !invokes.Contains(entry)) continue;
                if (entry.Repeat > 0f) entry.Time += entry.Repeat;
                else invokes.Remove(entry);
                if (entry.Owner && entry.Owner.gameObject.activeInHierarchy)
                    Messages.Call(entry.Owner, entry.Method, null);
            }
        }
    }
}
