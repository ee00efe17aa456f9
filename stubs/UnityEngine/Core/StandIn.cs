// Stand-in for the Unity engine's player loop: the host's part (not Unity API), used by the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Plays the engine: owns every object, runs the frame loop, and holds the devices' state.
    /// </summary>
    public static class StandIn
    {
        /// <summary>In Reset, after all objects are destroyed: subsystems clear their static state.</summary>
        public static event Action Resetting;
        /// <summary>Each fixed step after FixedUpdate, with Time.fixedDeltaTime.</summary>
        public static event Action<float> PhysicsStepping;
        /// <summary>After Update and coroutines, before LateUpdate.</summary>
        public static event Action AfterUpdate;
        /// <summary>After LateUpdate.</summary>
        public static event Action AfterLateUpdate;
        /// <summary>After AfterLateUpdate: cameras render.</summary>
        public static event Action Rendering;

        /// <summary>Every message logged through Debug, in order.</summary>
        public static readonly List<(LogType type, string message)> Logs = new List<(LogType, string)>();

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<Component> s_Components = new List<Component>();
        static readonly List<Object> s_PendingDestroy = new List<Object>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        static float s_FixedAccumulator;

        // ---- devices ----
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysPrev = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttonsHeld = new HashSet<string>();

        public static Vector2 MousePosition { get; set; }
        public static void KeyDown(KeyCode key) => keysHeld.Add(key);
        public static void KeyUp(KeyCode key) => keysHeld.Remove(key);
        public static void KeyDown(InputSystem.Key key) => KeyDown(InputSystem.Keyboard.ToKeyCode(key));
        public static void KeyUp(InputSystem.Key key) => KeyUp(InputSystem.Keyboard.ToKeyCode(key));
        public static void MouseButton(int button, bool down)
        {
            if (down) KeyDown(KeyCode.Mouse0 + button); else KeyUp(KeyCode.Mouse0 + button);
        }
        public static void SetAxis(string name, float value) => axes[name] = value;
        public static void SetButton(string name, bool down) { if (down) buttonsHeld.Add(name); else buttonsHeld.Remove(name); }
        public static void SetScreenSize(int width, int height) => Screen.SetResolution(width, height, false);

        /// <summary>Registers a scene for SceneManager.LoadScene; its build index is the order of registration.</summary>
        public static int RegisterScene(string name, Action build) => SceneManager.Register(name, build);
        /// <summary>Loads a registered scene now, as the player does at launch.</summary>
        public static void LoadScene(string name) => SceneManager.LoadNow(SceneManager.IndexOf(name));

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Components.Clear(); s_PendingDestroy.Clear(); s_Coroutines.Clear();
            keysHeld.Clear(); keysPrev.Clear(); keysDown.Clear(); keysUp.Clear(); axes.Clear();
            buttonsHeld.Clear();
            MousePosition = Vector2.zero;
            s_FixedAccumulator = 0f;
            QuitRequested = false;
            Logs.Clear();
            Time.ResetState();
            Screen.SetResolution(1920, 1080, true);
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            Application.targetFrameRate = -1;
            SceneManager.ResetState();
            InputSystem.InputAction.ResetState();
            Random.InitState(0);
            s_RendererFeatures.Clear();
            RenderGraph = new RenderGraph();
            Resetting?.Invoke();
        }

        public static void Run(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            UpdateDevices();
            foreach (var mb in Behaviours()) if (!mb.started && mb.isActiveAndEnabled) { mb.started = true; Invoke(mb, "Start"); }

            s_FixedAccumulator += Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                Send("FixedUpdate");
                PhysicsStepping?.Invoke(Time.fixedDeltaTime);
                Time.EndFixed();
            }
            Send("Update");
            RunCoroutines();
            AfterUpdate?.Invoke();
            Send("LateUpdate");
            AfterLateUpdate?.Invoke();
            Rendering?.Invoke();
            // OnGUI runs once per frame here; Unity calls it at least twice a frame, for layout
            // and repaint, and again for each input event.
            Send("OnGUI");
            // Destroy takes effect here only after rendering and OnGUI. Unity completes delayed
            // destruction after the Update loop and before rendering, so objects destroyed in
            // Update or LateUpdate still render one more frame here.
            FlushDestroys();
            SceneManager.LoadPending();
        }

        static void UpdateDevices()
        {
            keysDown = new HashSet<KeyCode>(keysHeld.Except(keysPrev));
            keysUp = new HashSet<KeyCode>(keysPrev.Except(keysHeld));
            keysPrev = new HashSet<KeyCode>(keysHeld);
            InputSystem.InputAction.UpdateAll();
        }

        static IEnumerable<MonoBehaviour> Behaviours() => s_Components.OfType<MonoBehaviour>().ToArray();

        static void Send(string message)
        {
            foreach (var mb in Behaviours())
                if (mb.isActiveAndEnabled && mb.started) Invoke(mb, message);
        }

        // ---- the render pipeline's part (URP): the URP stand-in sets the two hooks ----
        static readonly List<ScriptableObject> s_RendererFeatures = new List<ScriptableObject>();
        internal static Action<ScriptableObject> createRendererFeature;
        internal static Action<Camera, IReadOnlyList<ScriptableObject>> renderWithFeatures;

        /// <summary>
        /// The scene's URP renderer features, as its renderer data holds them in Unity: each is
        /// created now, then adds its passes for every camera rendered.
        /// </summary>
        public static void SetRendererFeatures(params ScriptableObject[] features)
        {
            s_RendererFeatures.Clear();
            s_RendererFeatures.AddRange(features);
            foreach (var feature in features) createRendererFeature(feature);
        }

        /// <summary>The graph each camera's passes are recorded into and executed; its commandBuffer holds the last camera's commands.</summary>
        public static RenderGraph RenderGraph { get; private set; } = new RenderGraph();

        internal static void RenderPipeline(Camera camera)
        {
            if (s_RendererFeatures.Count > 0) renderWithFeatures(camera, s_RendererFeatures);
        }

        // ---- objects ----
        internal static void Register(GameObject go) { s_Objects.Add(go); s_Components.Add(go.transform); }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (type == typeof(GameObject))
                return s_Objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy)).Cast<Object>().ToArray();
            return s_Components.Where(c => !c.destroyed && type.IsInstanceOfType(c) && (includeInactive || (c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)))).Cast<Object>().ToArray();
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1 })
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);

            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type.IsInstanceOfType(go.transform)) return go.transform;
                var old = go.transform;
                var rt = (Transform)Activator.CreateInstance(type, true);
                rt.gameObject = go;
                rt.localPositionValue = old.localPositionValue; rt.localRotationValue = old.localRotationValue; rt.localScaleValue = old.localScaleValue;
                rt.parentValue = old.parentValue;
                if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = rt;
                foreach (Transform c in old.children) { c.parentValue = rt; rt.children.Add(c); }
                go.components[go.components.IndexOf(old)] = rt;
                s_Components[s_Components.IndexOf(old)] = rt;
                go.transform = rt;
                old.destroyed = true;
                rt.OnParentChanged();
                return rt;
            }

            var comp = (Component)Activator.CreateInstance(type, true);
            FillSerializedDefaults(comp, 0);
            comp.gameObject = go;
            go.components.Add(comp);
            s_Components.Add(comp);
            if (go.activeInHierarchy) Awaken(comp);
            return comp;
        }

        /// <summary>As the serializer does for a new component: null serialized strings, arrays, lists and serializable classes get empty values.</summary>
        static void FillSerializedDefaults(object target, int depth)
        {
            if (depth > 4) return;
            foreach (var f in Fields(target.GetType(), typeof(Component)))
            {
                if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
                    && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    value = Activator.CreateInstance(t, true);
                    FillSerializedDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        static void Awaken(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.awoken) return;
                b.awoken = true;
                Invoke(b, "Awake");
                if (b.enabledValue && !b.destroyed && b.gameObject.activeInHierarchy) Invoke(b, "OnEnable");
            }
            else if (!c.awoken)
            {
                c.awoken = true;
                Invoke(c, "Awake");
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (active)
                {
                    if (c is Behaviour b && b.awoken) { if (b.enabledValue) Invoke(b, "OnEnable"); }
                    else Awaken(c);
                }
                else if (c is Behaviour b && b.awoken)
                {
                    if (b.enabledValue) Invoke(b, "OnDisable");
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfValue) ActiveChanged(child.gameObject, active);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { Awaken(b); return; }
            Invoke(b, b.enabledValue ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj) => s_PendingDestroy.Add(obj);

        static void FlushDestroys()
        {
            var due = s_PendingDestroy.ToArray();
            s_PendingDestroy.Clear();
            foreach (var obj in due) if (!obj.destroyed) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToArray()) DestroyComponent(c, active);
                go.transform.parentValue?.children.Remove(go.transform);
                go.transform.destroyed = true;
                go.destroyed = true;
                s_Objects.Remove(go);
                s_Components.Remove(go.transform);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                Invoke(obj, "OnDisable");
                Invoke(obj, "OnDestroy");
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Transform || c.destroyed) return;
            if (c is Behaviour b && b.awoken && active && b.enabledValue) Invoke(b, "OnDisable");
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (!(c is Behaviour bb) || bb.awoken) Invoke(c, "OnDestroy");
            c.destroyed = true;
            s_Components.Remove(c);
        }

        // ---- cloning ----
        internal static GameObject Clone(GameObject src, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneHierarchy(src, map);
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform)) RemapFields(c, map);
            copy.name = src.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            ActivateClone(copy);
            return copy;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.activeSelfValue = src.activeSelfValue;
            go.layer = src.layer; go.tag = src.tag;
            Transform st = src.transform, dt = go.transform;
            CopyFields(st, dt, typeof(Component));
            dt.parentValue = null;
            map[src] = go; map[st] = dt;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                // Every instance field below Component is copied here, private and NonSerialized
                // ones included. Unity's Instantiate copies only serialized fields, so the others
                // keep the values the clone's own constructor and field initializers give.
                CopyFields(c, nc, typeof(Component));
                if (nc is MonoBehaviour m) m.started = false;
                go.components.Add(nc);
                s_Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.parentValue = dt;
                dt.children.Add(cc.transform);
            }
            return go;
        }

        static void ActivateClone(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (!(c is Transform)) Awaken(c);
            foreach (Transform child in go.transform.children.ToArray()) ActivateClone(child.gameObject);
        }

        static IEnumerable<FieldInfo> Fields(Type t, Type stop)
        {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        static void CopyFields(object from, object to, Type stop)
        {
            foreach (var f in Fields(from.GetType(), stop))
            {
                if (f.Name == "coroutines" && f.DeclaringType == typeof(MonoBehaviour)) continue;
                if (f.DeclaringType == typeof(Transform) && f.Name == "children") continue;
                f.SetValue(to, f.GetValue(from));
            }
        }

        static void RemapFields(object target, Dictionary<object, object> map)
        {
            foreach (var f in Fields(target.GetType(), typeof(Component)))
            {
                if (f.DeclaringType == typeof(MonoBehaviour) || f.DeclaringType == typeof(Behaviour)) continue;
                f.SetValue(target, Remap(f.GetValue(target), map, 0));
            }
        }

        static object Remap(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || depth > 8) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            if (value is Object || value is string || value is Delegate || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            Type type = value.GetType();
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Remap(item, map, depth + 1));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.Namespace?.StartsWith("System") == true)
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                foreach (var f in Fields(type, null)) f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }

        // ---- messages ----
        static MethodInfo FindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
            s_Methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message by name (any access level, inherited too); returns whether the target has it.</summary>
        internal static bool Invoke(object target, string name, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return false;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            return true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            owner.coroutines.Add(co);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); more = false; }
            if (more)
            {
                co.waitingOn = co.routine.Current;
                if (co.waitingOn is WaitForSeconds w) co.resumeTime = Time.time + w.seconds;
                return;
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
            s_Coroutines.Remove(co);
        }

        static void RunCoroutines()
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed) { s_Coroutines.Remove(co); co.owner.coroutines.Remove(co); continue; }
                // Apart from WaitForSeconds, custom yield instructions and other coroutines, any
                // yielded value, null included, resumes on the next frame after Update. Unity
                // resumes WaitForFixedUpdate and WaitForEndOfFrame at their own points of the
                // loop, which this loop does not.
                object w = co.waitingOn;
                if (w is WaitForSeconds && Time.time < co.resumeTime - 1e-6f) continue;
                if (w is CustomYieldInstruction cy && cy.keepWaiting) continue;
                if (w is Coroutine other && !other.done) continue;
                if (co.lastFrame == Time.frameCount) continue;
                Advance(co);
            }
        }
    }
}
