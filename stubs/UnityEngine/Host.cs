// Stand-in for the Unity engine (UnityEngine): the player loop as Unity runs it, and the one class the host
// program (the example, the tests) drives: register scenes and prefabs, start, step frames, give input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal float time;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static bool loading, makingAsset;
        static float fixedTimeLeft;
        static int pendingScene = -1;
        static AsyncOperation pendingOperation;

        /// <summary>Where log lines go (Debug.Log, print, errors).</summary>
        public static Action<string> Log = Console.WriteLine;
        public static bool QuitRequested { get; internal set; }
        public static int ActiveScene { get; private set; } = -1;

        public static void RegisterScene(int buildIndex, Action build) => scenes[buildIndex] = build;

        /// <summary>Builds a prefab asset: objects made by build stay out of every scene until instantiated.</summary>
        public static GameObject MakePrefab(string name, Func<GameObject> build)
        {
            bool was = makingAsset;
            makingAsset = true;
            GameObject go = build();
            makingAsset = was;
            if (name != null)
                prefabs[name] = go;
            return go;
        }

        public static void Start(int buildIndex)
        {
            LoadScene(buildIndex);
            Step(0.02f);
        }

        public static void Step(float seconds)
        {
            // A scene asked for with LoadSceneAsync loads whole at the start of the first Step
            // after the request frame, so progress goes from 0.9 straight to 1 and isDone turns
            // true within that one Step, while Unity spreads the load over several frames.
            if (pendingScene >= 0 && pendingOperation.requestFrame < Time.frameCount)
            {
                int scene = pendingScene;
                pendingScene = -1;
                LoadScene(scene);
                pendingOperation.isDone = true;
                pendingOperation.progress = 1f;
            }
            Time.Advance(seconds);
            RunStarts();
            fixedTimeLeft += Time.deltaTime;
            while (fixedTimeLeft >= Time.fixedDeltaTime)
            {
                RunStarts();
                fixedTimeLeft -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate", true);
                Physics2D.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            Broadcast("Update", true);
            RunInvokes();
            RunCoroutines();
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (!c.destroyed && (!(c is Behaviour b) || b.enabled))
                            c.Tick(Time.deltaTime, Time.unscaledDeltaTime);
            Broadcast("LateUpdate", true);
            EndOfFrame();
            Input.EndFrame();
        }

        public static void Run(float seconds, float frame = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-6f && !QuitRequested; t += frame)
                Step(Math.Min(frame, seconds - t));
        }

        public static void PressKey(KeyCode key)
        {
            Input.down.Add(key);
            Step(1f / 30f);
        }

        public static void HoldHorizontal(float value) => Input.horizontal = value;

        public static void Touch(Vector2 point)
        {
            Input.mouse = point;
            Input.mouseHeld = true;
            Input.touchList.Clear();
            Input.touchList.Add(new Touch { position = point, fingerId = 0, phase = TouchPhase.Began });
        }

        public static void Release()
        {
            Input.mouseHeld = false;
            Input.touchList.Clear();
        }

        /// <summary>Clicks the active Button or Toggle named name (the first found); false when there is none.</summary>
        public static bool Click(string name)
        {
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy || go.name != name)
                    continue;
                // Only OnPointerEnter is sent, and the Selectable is pressed directly, while
                // Unity's event system would also send pointer down, up and click events to the
                // object's handlers.
                IPointerEnterHandler[] pointed = go.GetComponents<IPointerEnterHandler>();
                foreach (IPointerEnterHandler h in pointed)
                    h.OnPointerEnter(new PointerEventData(null));
                Selectable s = go.GetComponent<Selectable>();
                if ((s == null || !s.enabled) && pointed.Length == 0)
                    continue;
                if (s != null && s.enabled && s.interactable)
                    s.Press();
                Step(1f / 30f);
                return true;
            }
            return false;
        }

        public static void Focus(bool hasFocus)
        {
            SendToAll("OnApplicationFocus", hasFocus);
            SendToAll("OnApplicationPause", !hasFocus);
            Step(1f / 30f);
        }

        public static void Quit()
        {
            // OnApplicationQuit goes out at once but nothing stops: Step keeps running frames and
            // only Run checks QuitRequested, while Unity shuts the player down after the frame.
            SendToAll("OnApplicationQuit", null);
            QuitRequested = true;
        }

        /// <summary>Destroys everything and resets the engine's state, for the next run or test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray())
                DestroyNow(go);
            roots.Clear();
            GameObject.all.Clear();
            invokes.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            prefabs.Clear();
            scenes.Clear();
            pendingScene = -1;
            ActiveScene = -1;
            QuitRequested = false;
            fixedTimeLeft = 0;
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reload();
        }

        internal static void LoadScene(int buildIndex)
        {
            foreach (GameObject go in roots.ToArray())
                if (!go.keptOnLoad)
                    DestroyNow(go);
            ActiveScene = buildIndex;
            Time.timeSinceLevelLoad = 0;
            var before = new HashSet<GameObject>(roots);
            loading = true;
            try
            {
                // An index that was never registered throws KeyNotFoundException here, after the
                // old scene's objects are already destroyed, while Unity logs an error and keeps
                // the current scene.
                scenes[buildIndex]();
            }
            finally
            {
                loading = false;
            }
            foreach (GameObject go in roots.ToArray())
                if (!before.Contains(go) && go.activeInHierarchy)
                    ActiveChanged(go, true);
            SceneManager.RaiseLoaded(buildIndex);
        }

        internal static void LoadSceneAsync(int buildIndex, AsyncOperation op)
        {
            pendingScene = buildIndex;
            pendingOperation = op;
            op.requestFrame = Time.frameCount;
            op.progress = 0.9f;
        }

        internal static void AddRoot(GameObject go)
        {
            if (makingAsset)
            {
                GameObject.all.Remove(go);
                go.isAsset = true;
                return;
            }
            if (!go.isAsset)
                roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        // ---- lifecycle ----

        internal static void Awaken(Component c)
        {
            if (loading || c.gameObject.isAsset)
                return;
            if (c is MonoBehaviour mb)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Call(mb, "Awake", null, false);
                }
                if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.onEnabled = true;
                    Call(mb, "OnEnable", null, false);
                }
            }
            else if (!(c is Behaviour b) || b.enabled)
                c.OnHostEnable();
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (loading || go.isAsset)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed)
                    continue;
                if (nowActive)
                    Awaken(c);
                else if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled)
                    {
                        mb.onEnabled = false;
                        Call(mb, "OnDisable", null, false);
                    }
                    foreach (Coroutine co in coroutines.Where(co => co.owner == mb))
                        co.done = true;
                }
                else
                    c.OnHostDisable();
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    ActiveChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (loading || b.gameObject.isAsset || !b.gameObject.activeInHierarchy)
                return;
            if (b is MonoBehaviour mb)
            {
                if (!mb.awoken)
                    return;
                if (mb.enabled && !mb.onEnabled)
                {
                    mb.onEnabled = true;
                    Call(mb, "OnEnable", null, false);
                }
                else if (!mb.enabled && mb.onEnabled)
                {
                    mb.onEnabled = false;
                    Call(mb, "OnDisable", null, false);
                }
            }
            else if (b.enabled)
                b.OnHostEnable();
            else
                b.OnHostDisable();
        }

        static void RunStarts()
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                        if (mb.awoken && !mb.started && mb.enabled && go.activeInHierarchy && !Doomed(go))
                        {
                            mb.started = true;
                            Call(mb, "Start", null, false);
                        }
        }

        // Unity never starts an object destroyed before its first frame (e.g. a duplicate singleton in its Awake).
        static bool Doomed(GameObject go) => toDestroy.Any(p => p.Value <= Time.time && (p.Key == go || (p.Key is GameObject g && go.transform.IsChildOf(g.transform))));

        static void Broadcast(string message, bool startedOnly)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                        if (mb.enabled && (mb.started || !startedOnly) && go.activeInHierarchy && Method(mb.GetType(), message, 0) != null)
                            Call(mb, message, null, false);
        }

        static void SendToAll(string message, object arg)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                        Call(mb, message, arg, false);
        }

        // ---- messages ----

        internal static MethodInfo Method(Type type, string name, int args)
        {
            string key = type.FullName + ":" + name + ":" + args;
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethod);
            methods[key] = found;
            return found;
        }

        /// <summary>Calls a message on one script as Unity does: private methods too, a returned IEnumerator runs as a coroutine.</summary>
        internal static bool Call(MonoBehaviour mb, string name, object value, bool withValue)
        {
            MethodInfo m = null;
            if (withValue || value != null)
            {
                m = Method(mb.GetType(), name, 1);
                if (m != null && value != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                    m = null;
            }
            object[] args = null;
            if (m != null)
                args = new[] { value ?? DefaultOf(m.GetParameters()[0].ParameterType) };
            else
                m = Method(mb.GetType(), name, 0);
            if (m == null)
                return false;
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator routine)
                    StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + " (" + mb.GetType().Name + "." + name + ")\n" + e.InnerException.StackTrace);
            }
            return true;
        }

        static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        internal static void AddInvoke(MonoBehaviour owner, string method, float time)
        {
            invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time });
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.time > Time.time)
                    continue;
                invokes.Remove(i);
                if (i.owner && !Call(i.owner, i.method, null, false))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || !co.owner)
                {
                    co.done = true;
                    coroutines.Remove(co);
                    continue;
                }
                if (co.waiting != null && co.waiting())
                    continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Advance(Coroutine co)
        {
            co.waiting = null;
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.GetType().Name + ": " + e.Message + " (coroutine of " + co.owner.GetType().Name + ")\n" + e.StackTrace);
                    co.done = true;
                    break;
                }
                if (co.done)
                    break;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                int frame = Time.frameCount;
                switch (current)
                {
                    case WaitForSeconds w:
                        float until = Time.time + w.seconds;
                        co.waiting = () => Time.time < until;
                        return;
                    case Coroutine other:
                        co.waiting = () => !other.done;
                        return;
                    case AsyncOperation op:
                        co.waiting = () => !op.isDone;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting)
                            continue;
                        co.waiting = () => custom.keepWaiting;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    default:
                        co.waiting = () => Time.frameCount == frame;
                        return;
                }
            }
            co.done = true;
        }

        // ---- destroy ----

        internal static void Destroy(Object obj, float t)
        {
            if (obj)
                toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void EndOfFrame()
        {
            foreach (var pair in toDestroy.ToArray())
                if (pair.Value <= Time.time)
                {
                    toDestroy.Remove(pair);
                    DestroyNow(pair.Key);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    ActiveChanged(go, false);
                DestroyTree(go);
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Transform t)
                DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.onEnabled)
                    {
                        mb.onEnabled = false;
                        Call(mb, "OnDisable", null, false);
                    }
                    if (mb.awoken)
                        Call(mb, "OnDestroy", null, false);
                    invokes.RemoveAll(i => i.owner == mb);
                }
                else
                    c.OnHostDisable();
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb.awoken)
                    Call(mb, "OnDestroy", null, false);
                invokes.RemoveAll(i => i.owner == mb);
            }
            foreach (Component c in go.components)
                c.destroyed = true;
            go.destroyed = true;
            GameObject.all.Remove(go);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool wasLoading = loading;
            loading = true;
            GameObject copy = CopyTree(source, map);
            foreach (object o in map.Values.ToArray())
                if (o is Component c && !(c is Transform))
                    FixFields(c, c.GetType(), map);
            copy.name = source.name + "(Clone)";
            if (parent != null)
                copy.transform.SetParent(parent, false);
            else
            {
                AddRoot(copy);
                copy.transform.localPosition = source.transform.position;
                copy.transform.localRotation = source.transform.rotation;
                copy.transform.localScale = source.transform.lossyScale;
            }
            if (position.HasValue)
                copy.transform.position = position.Value;
            if (rotation.HasValue)
                copy.transform.rotation = rotation.Value;
            loading = wasLoading;
            if (copy.activeInHierarchy)
                ActiveChanged(copy, true);
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            var t = (Transform)source.transform.CloneComponent();
            t.parentTransform = null;
            t.children = new List<Transform>();
            t.destroyed = false;
            var go = new GameObject(source.name, t) { tag = source.tag, layer = source.layer };
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                Component cc = c.CloneComponent();
                cc.gameObject = go;
                if (cc is MonoBehaviour mb)
                    mb.awoken = mb.started = mb.onEnabled = false;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.parentTransform = t;
                t.children.Add(cg.transform);
            }
            return go;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static void FixFields(object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsPrimitive && f.FieldType != typeof(string) && !f.IsInitOnly)
                        f.SetValue(target, CopyValue(f.GetValue(target), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum)
                return value;
            if (map.TryGetValue(value, out object mapped))
                return mapped;
            if (value is Object)
                return value;
            Type type = value.GetType();
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                if (!type.GetElementType().IsPrimitive)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                object copy = Activator.CreateInstance(type);
                // The map compares by reference, so a list, dictionary or array reached from two
                // fields becomes one shared copy, while Unity serializes each field's collection
                // inline and the clone would get two separate ones.
                map[value] = copy;
                if (value is IDictionary dict)
                    foreach (DictionaryEntry e in dict)
                        ((IDictionary)copy)[e.Key] = CopyValue(e.Value, map);
                else
                    foreach (object e in (IList)value)
                        ((IList)copy).Add(CopyValue(e, map));
                return copy;
            }
            if (type.IsValueType && (type.Namespace ?? "").StartsWith("System") || type.Namespace == "UnityEngine" && type.IsValueType)
                return value;
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = memberwiseClone.Invoke(value, null);
                if (!type.IsValueType)
                    map[value] = copy;
                FixFields(copy, type, map);
                return copy;
            }
            // An object of a class without [Serializable] is shared between the original and the
            // copy, while Unity does not serialize such a field, so in its clone the field keeps
            // the value set when the copy is constructed.
            return value;
        }
    }
}
