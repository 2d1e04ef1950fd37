// The engine stand-in's loop: messages by name in Unity's order, coroutines, Invoke, deferred Destroy,
// scenes, prefab cloning with reference remapping, trigger overlaps. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal sealed class SceneData { public int handle; public string name; public bool loaded = true; }
        internal sealed class SceneOp : AsyncOperation { public string name; public LoadSceneMode mode; }
        internal sealed class PendingInvoke { public MonoBehaviour owner; public string method; public float due; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<GameObject> pendingRefresh = new List<GameObject>();
        internal static readonly List<Task> webTasks = new List<Task>();
        internal static readonly List<SceneOp> sceneOps = new List<SceneOp>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static int _nextScene;

        internal static int deferDepth;
        internal static bool assetMode;
        internal static SceneData Active, Ddol, Loading;

        static Engine()
        {
            Ddol = NewScene("DontDestroyOnLoad");
            Active = NewScene("Untitled");
        }

        internal static SceneData NewScene(string name)
        {
            var s = new SceneData { handle = ++_nextScene, name = name };
            scenes[s.handle] = s;
            return s;
        }

        internal static void Register(GameObject go)
        {
            if (assetMode) { go.isAsset = true; return; }
            go.sceneHandle = (Loading ?? Active).handle;
            objects.Add(go);
        }

        // ── Messages ──────────────────────────────────────────────────────────

        static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name);
            return _methods[(type, name)] = m;
        }

        internal static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                if (name == "Start" && result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Host.Fail(e.InnerException); }
        }

        static void SendAll(GameObject go, string name, object arg)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) Send(mb, name, arg);
        }

        // ── Activation ────────────────────────────────────────────────────────

        internal static void Refresh(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            if (deferDepth > 0) { if (!pendingRefresh.Contains(go)) pendingRefresh.Add(go); return; }
            RefreshNow(go);
        }

        internal static void EndDefer()
        {
            if (--deferDepth > 0) return;
            while (pendingRefresh.Count > 0)
            {
                var list = pendingRefresh.ToArray();
                pendingRefresh.Clear();
                foreach (var go in list) RefreshNow(go);
            }
        }

        static void RefreshNow(GameObject go)
        {
            if (go.destroyed || go.isAsset) return;
            foreach (var c in go.components.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.destroyed) continue;
                if (go.activeInHierarchy && !mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                bool want = mb.awoken && !mb.destroyed && go.activeInHierarchy && mb.enabled;
                if (want && !mb.onEnabled)
                {
                    mb.onEnabled = true;
                    Send(mb, "OnEnable");
                    if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
                }
                else if (!want && mb.onEnabled)
                {
                    mb.onEnabled = false;
                    Send(mb, "OnDisable");
                }
            }
            if (!go.activeInHierarchy)
                foreach (var mb in go.components.OfType<MonoBehaviour>()) StopCoroutines(mb);
            foreach (var child in go.transform.children.ToArray()) RefreshNow(child.gameObject);
        }

        // ── Coroutines and Invoke ─────────────────────────────────────────────

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, lastFrame = Time.frameCount };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines)
                if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        static void Step(Coroutine c)
        {
            while (true)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Host.Fail(e); c.done = true; return; }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = top.Current;
                if (c.wait is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        /// <summary>
        /// Any other yield, null included, resumes in the next frame's coroutine pass after Update;
        /// Unity resumes WaitForEndOfFrame after rendering and WaitForFixedUpdate after the physics
        /// step.
        /// </summary>
        static bool Ready(Coroutine c) => c.wait switch
        {
            WaitForSeconds _ => Time.time >= c.resumeAt - 1e-4f,
            WaitUntil u => u.predicate(),
            Coroutine other => other.done,
            AsyncOperation op => op.isDone,
            _ => true
        };

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.lastFrame == Time.frameCount) continue;
                bool ready;
                try { ready = Ready(c); }
                catch (Exception e) { Host.Fail(e); c.done = true; continue; }
                if (!ready || c.done) continue;
                c.lastFrame = Time.frameCount;
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.Where(i => i.due <= Time.time + 1e-4f).ToArray())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed) Send(inv.owner, inv.method);
            }
        }

        // ── Destroy ───────────────────────────────────────────────────────────

        internal static void QueueDestroy(Object o)
        {
            if (o is null || o.destroyed || destroyQueue.Contains(o)) return;
            destroyQueue.Add(o);
        }

        static void ProcessDestroyQueue()
        {
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Can't destroy Transform component."); break;
                case Component c: DestroyComponent(c); break;
                default: o.destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
                if (mb.awoken) Send(mb, "OnDestroy");
                Forget(mb);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
            foreach (var c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) Forget(mb);
            }
            go.destroyed = true;
            go.transform.Detach();
            objects.Remove(go);
        }

        static void Forget(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            behaviours.Remove(mb);
            pendingStart.Remove(mb);
        }

        // ── Scenes ────────────────────────────────────────────────────────────

        internal static SceneOp QueueLoad(string name, LoadSceneMode mode)
        {
            var op = new SceneOp { name = name, mode = mode };
            sceneOps.Add(op);
            return op;
        }

        static void ProcessSceneOps()
        {
            // Each queued load finishes in one step at the start of the next frame once activation
            // is allowed, whereas Unity's asynchronous loads take several frames.
            while (sceneOps.Count > 0)
            {
                var op = sceneOps[0];
                op.progress_ = 0.9f;
                if (!op.allowSceneActivation) return;
                sceneOps.RemoveAt(0);
                LoadNow(op.name, op.mode);
                op.done_ = true;
                op.RaiseCompleted();
            }
        }

        internal static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in objects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && go.sceneHandle != Ddol.handle) DestroyGameObject(go);
                foreach (var s in scenes.Values)
                    if (s != Ddol) s.loaded = false;
            }
            var scene = NewScene(name);
            if (mode == LoadSceneMode.Single) Active = scene;
            var previous = Loading;
            Loading = scene;
            deferDepth++;
            try
            {
                if (sceneBuilders.TryGetValue(name, out var build)) build();
            }
            finally
            {
                Loading = previous;
                EndDefer();
            }
            SceneManager.RaiseLoaded(new Scene(scene.handle), mode);
        }

        // ── Find ──────────────────────────────────────────────────────────────

        internal static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go.components.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }

        // ── Instantiate ───────────────────────────────────────────────────────

        internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            // Only GameObjects can be cloned here: a Component passed in fails this cast, while
            // Unity's Instantiate also accepts a component and clones its GameObject.
            var source = (GameObject)original;
            bool wasAsset = assetMode;
            assetMode = false;
            deferDepth++;
            GameObject clone;
            try
            {
                clone = Clone(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && c is not Transform) CopyFields(c, pair.Value, map);
                clone.name = source.name + "(Clone)";
                if (parent != null) clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                Refresh(clone);
            }
            finally
            {
                assetMode = wasAsset;
                EndDefer();
            }
            return clone;
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            bool rect = source.transform is RectTransform;
            var go = new GameObject(source.name, rect ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = source.tag,
                layer = source.layer,
                activeSelf_ = source.activeSelf_
            };
            var t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (rect) ((RectTransform)t).anchoredPosition = ((RectTransform)source.transform).anchoredPosition;
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
                Clone(child.gameObject, map).transform.SetParentRaw(t);
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        f.SetValue(target, DeepCopy(f.GetValue(source), map));
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t)
                   && !(t.Namespace ?? "").StartsWith("System");
        }

        static object DeepCopy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
            }
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(DeepCopy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (var e in list) copy.Add(DeepCopy(e, map));
                return copy;
            }
            var result = t.IsValueType ? value : Activator.CreateInstance(t, true);
            CopyFields(value, result, map);
            return result;
        }

        // ── Physics triggers ──────────────────────────────────────────────────

        static void Triggers()
        {
            var live = objects.Where(g => !g.destroyed && g.activeInHierarchy)
                              .SelectMany(g => g.components.OfType<Collider>())
                              .Where(c => c.enabled && !c.destroyed).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Pairs need only one trigger and an overlap here; Unity also requires a
                    // Rigidbody on one side and honors the layer collision matrix.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && a.Overlaps(b)) now.Add((a, b));
                }
            foreach (var (a, b) in now.Where(p => !_contacts.Contains(p)))
            {
                SendAll(a.gameObject, "OnTriggerEnter", b);
                SendAll(b.gameObject, "OnTriggerEnter", a);
            }
            foreach (var (a, b) in _contacts.Where(p => !now.Contains(p)))
            {
                if (a.destroyed || b.destroyed) continue;
                SendAll(a.gameObject, "OnTriggerExit", b);
                SendAll(b.gameObject, "OnTriggerExit", a);
            }
            _contacts = now;
        }

        // ── Frame ─────────────────────────────────────────────────────────────

        internal static void Frame(float dt)
        {
            Time.frameCount++;
            Time.deltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;

            ProcessSceneOps();
            // Triggers are checked once per rendered frame, not on Unity's fixed physics timestep,
            // which can run zero or several times a frame.
            Triggers();

            while (true)
            {
                var ready = pendingStart.Where(mb => mb.onEnabled).ToArray();
                if (ready.Length == 0) break;
                foreach (var mb in ready)
                {
                    pendingStart.Remove(mb);
                    if (!mb.onEnabled || mb.started) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }

            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.onEnabled && !mb.destroyed) Send(mb, "Update");

            RunInvokes();
            if (webTasks.Count > 0)
            {
                // The frame blocks, up to 30 seconds, until every pending web task has finished,
                // whereas Unity's web requests complete in the background across frames.
                try { Task.WaitAll(webTasks.ToArray(), TimeSpan.FromSeconds(30)); } catch (AggregateException) { }
                webTasks.Clear();
            }
            RunCoroutines();

            foreach (var mb in behaviours.ToArray())
                if (mb.started && mb.onEnabled && !mb.destroyed) Send(mb, "LateUpdate");

            ProcessDestroyQueue();
            InputSystem.Mouse.current.delta.value = Vector2.zero;
        }

        internal static void Clear()
        {
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyGameObject(go);
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            pendingRefresh.Clear();
            webTasks.Clear();
            sceneOps.Clear();
            sceneBuilders.Clear();
            _contacts.Clear();
            foreach (var s in scenes.Values)
                if (s != Ddol) s.loaded = false;
            Active = NewScene("Untitled");
            Loading = null;
            deferDepth = 0;
            assetMode = false;
        }
    }
}
