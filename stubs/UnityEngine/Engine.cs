// Stand-in for the Unity engine: the player loop the host drives (Step, Reset) and the object
// bookkeeping behind messages, Instantiate, Destroy, invokes and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Host controls, not Unity API: Step runs one frame in Unity's order, Reset clears the scene,
    /// the clocks and the input.
    /// </summary>
    public static class Engine
    {
        private class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeatRate;
        }

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Object> s_pendingDestroy = new List<Object>();
        private static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_messages = new Dictionary<(Type, string, int), MethodInfo>();
        private static bool s_inEndOfFrame;

        internal static int frameCount;

        /// <summary>Runs one frame of deltaTime unscaled seconds.</summary>
        public static void Step(float deltaTime)
        {
            frameCount++;
            Time.Advance(deltaTime);
            Input.BeginFrame();

            RunStarts();
            if (Time.deltaTime > 0f)
            {
                Broadcast("FixedUpdate");
                Physics.SendTriggerMessages();
            }
            Broadcast("Update");
            RunInvokes();
            RunCoroutines(false);
            Broadcast("LateUpdate");
            s_inEndOfFrame = true;
            RunCoroutines(true);
            s_inEndOfFrame = false;

            foreach (Object obj in s_pendingDestroy.ToArray())
                DestroyNow(obj);
            s_pendingDestroy.Clear();
            Input.EndFrame();
        }

        /// <summary>Destroys every scene object and clears the clocks and the input.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go && ReferenceEquals(go.transform.parent, null))
                    DestroyNow(go);
            }
            s_objects.Clear();
            s_pendingDestroy.Clear();
            s_invokes.Clear();
            s_coroutines.Clear();
            frameCount = 0;
            Time.Reset();
            Input.Reset();
            Camera.s_current = null;
            EventSystems.EventSystem.current = null;
            Application.quitRequested = false;
            SceneManagement.SceneManager.requestedBuildIndex = -1;
        }

        internal static IEnumerable<GameObject> Objects()
        {
            return s_objects.ToArray().Where(go => go);
        }

        internal static IEnumerable<Behaviour> Behaviours()
        {
            return Objects().SelectMany(go => go.m_components.OfType<Behaviour>()).ToArray();
        }

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
        }

        internal static void Attach(GameObject go, Component component)
        {
            component.m_gameObject = go;
            go.m_components.Add(component);
        }

        // --- Messages

        private static MethodInfo FindMessage(Type type, string message, int parameters)
        {
            var key = (type, message, parameters);
            if (s_messages.TryGetValue(key, out MethodInfo found))
                return found;

            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == parameters);
                if (found != null)
                    break;
            }

            s_messages[key] = found;
            return found;
        }

        internal static void SendMessage(Object target, string message, params object[] args)
        {
            MethodInfo method = FindMessage(target.GetType(), message, args.Length);
            if (method != null)
                Call(method, target, args);
        }

        /// <summary>Calls a script's method; an exception it throws is logged, as Unity does, and the frame goes on.</summary>
        internal static void Call(MethodInfo method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException);
            }
        }

        private static void LogException(Exception e)
        {
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        private static void Broadcast(string message)
        {
            foreach (Behaviour b in Behaviours())
            {
                if (b.m_started && b.isActiveAndEnabled)
                    SendMessage(b, message);
            }
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Behaviour b in Behaviours())
                {
                    if (!b.m_started && b.isActiveAndEnabled)
                    {
                        b.m_started = true;
                        any = true;
                        SendMessage(b, "Start");
                    }
                }
            }
        }

        /// <summary>Awake and OnEnable for a component added to an object.</summary>
        internal static void ComponentAdded(Component component)
        {
            if (component is Behaviour b && b.gameObject.activeInHierarchy)
                Wake(b);
        }

        private static void Wake(Behaviour b)
        {
            if (!b.m_awake)
            {
                b.m_awake = true;
                SendMessage(b, "Awake");
            }
            if (b.enabled && !b.m_onEnableCalled && b.gameObject.activeInHierarchy && !b.m_destroyed)
            {
                b.m_onEnableCalled = true;
                SendMessage(b, "OnEnable");
            }
        }

        private static void Sleep(Behaviour b)
        {
            if (b.m_onEnableCalled)
            {
                b.m_onEnableCalled = false;
                SendMessage(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_awake || !b.gameObject.activeInHierarchy)
                return;
            if (b.enabled)
                Wake(b);
            else
                Sleep(b);
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.Children())
            {
                foreach (GameObject go in Hierarchy(child.gameObject))
                    yield return go;
            }
        }

        /// <summary>Sends the messages of an object whose active-in-hierarchy state may have changed.</summary>
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive)
                return;

            foreach (GameObject g in Hierarchy(go).ToArray())
            {
                foreach (Behaviour b in g.m_components.OfType<Behaviour>().ToArray())
                {
                    if (isActive)
                    {
                        if (g.activeInHierarchy)
                            Wake(b);
                    }
                    else
                    {
                        Sleep(b);
                        if (b is MonoBehaviour mb)
                            StopCoroutines(mb);
                    }
                }
            }
        }

        // --- Instantiate and Destroy

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                SerializedFields.Copy(so, copy, new Dictionary<Object, Object>());
                copy.name = so.name + "(Clone)";
                SendMessage(copy, "Awake");
                SendMessage(copy, "OnEnable");
                return copy;
            }

            GameObject sourceRoot = original is GameObject g ? g : ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneObjects(sourceRoot, map);

            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component source && !(source is Transform))
                    SerializedFields.Copy(source, (Component)pair.Value, map);
            }

            root.name = sourceRoot.name + "(Clone)";
            Transform t = root.transform;
            if (parent)
            {
                t.SetParentInternal(parent);
            }
            else
            {
                t.localPosition = sourceRoot.transform.position;
                t.localRotation = sourceRoot.transform.rotation;
            }
            if (position.HasValue)
                t.position = position.Value;
            if (rotation.HasValue)
                t.rotation = rotation.Value;

            foreach (GameObject go in Hierarchy(root))
                Register(go);
            ActivationChanged(root, false);

            return map[original];
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;

            Transform from = source.transform, to = copy.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;

            foreach (Component c in source.m_components.Skip(1))
            {
                Component component = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(copy, component);
                map[c] = component;
            }

            foreach (Transform child in from.Children())
                CloneObjects(child.gameObject, map).transform.SetParentInternal(to);

            return copy;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!s_pendingDestroy.Contains(obj))
                s_pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;

            switch (obj)
            {
                case GameObject go:
                    bool wasActive = go.activeInHierarchy;
                    go.m_activeSelf = false;
                    ActivationChanged(go, wasActive);
                    foreach (GameObject g in Hierarchy(go).ToArray())
                    {
                        foreach (Component c in g.m_components.ToArray())
                            DestroyComponent(c);
                        g.m_destroyed = true;
                    }
                    go.transform.SetParentInternal(null);
                    s_objects.RemoveAll(o => !o);
                    break;
                case Component component:
                    if (component is Transform)
                        DestroyNow(component.gameObject);
                    else
                    {
                        if (component is Behaviour b)
                            Sleep(b);
                        DestroyComponent(component);
                        component.gameObject.m_components.Remove(component);
                    }
                    break;
                default:
                    SendMessage(obj, "OnDisable");
                    SendMessage(obj, "OnDestroy");
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.m_awake)
                SendMessage(b, "OnDestroy");
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                CancelInvoke(mb, null);
            }
            c.m_destroyed = true;
        }

        // --- Invokes

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            s_invokes.Add(new PendingInvoke { owner = owner, method = method, time = Time.time + time, repeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(invoke) || invoke.time > Time.time)
                    continue;

                if (invoke.repeatRate > 0f)
                    invoke.time += invoke.repeatRate;
                else
                    s_invokes.Remove(invoke);

                if (invoke.owner && invoke.owner.gameObject.activeInHierarchy)
                    SendMessage(invoke.owner, invoke.method);
            }
        }

        // --- Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine { m_owner = owner, m_routine = routine };
            s_coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines.Where(c => ReferenceEquals(c.m_owner, owner)).ToArray())
            {
                c.m_done = true;
                s_coroutines.Remove(c);
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                more = false;
            }

            if (!more)
            {
                coroutine.m_done = true;
                s_coroutines.Remove(coroutine);
                return;
            }

            object current = coroutine.m_routine.Current;
            coroutine.m_endOfFrame = current is WaitForEndOfFrame;
            coroutine.m_resumeFrame = frameCount + (coroutine.m_endOfFrame && !s_inEndOfFrame ? 0 : 1);
            coroutine.m_resumeTime = current is WaitForSeconds wait ? Time.time + wait.m_Seconds : 0f;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done || c.m_endOfFrame != endOfFrame || c.m_resumeFrame > frameCount || c.m_resumeTime > Time.time)
                    continue;
                if (c.m_routine.Current is Coroutine inner && !inner.m_done)
                    continue;
                if (!c.m_owner || !c.m_owner.gameObject.activeInHierarchy)
                {
                    c.m_done = true;
                    s_coroutines.Remove(c);
                    continue;
                }
                Advance(c);
            }
        }
    }
}
