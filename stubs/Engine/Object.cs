// Stand-in for the Unity engine, written from the project's calls: Object, Component, Behaviour,
// MonoBehaviour, ScriptableObject and Instantiate's copying of object trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Object, Component, Behaviour, MonoBehaviour and ScriptableObject. A
    /// destroyed object counts as null for ==, != and the bool conversion. Every Instantiate
    /// overload goes to Cloner. For a ScriptableObject, Cloner creates a fresh instance and copies
    /// its fields. For a GameObject or component, it first builds the whole copied tree and records
    /// each original-to-copy pair in a map. It then copies serialized fields through that map,
    /// places the root, registers the copies in a scene and activates the live ones. Other objects
    /// are cloned with a shallow memberwise copy.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public class Object
    {
        static int lastInstanceId;
        int instanceId = Interlocked.Increment(ref lastInstanceId);
        string objectName = "";
        internal bool isDestroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value ?? "";

        public int GetInstanceID() => instanceId;

        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && isDestroyed;
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Copies of objects other than GameObjects, components and ScriptableObjects (materials, sprites...).
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = Interlocked.Increment(ref lastInstanceId);
            copy.isDestroyed = false;
            return copy;
        }

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Instantiate(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                EngineLoop.QueueDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                EngineLoop.DestroyNow(obj);
            }
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored and the object is passed straight to
        /// DestroyImmediate. Unity refuses to destroy an asset when this flag is false.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go))
            {
                SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
            }
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineLoop.FindObjects(type))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in EngineLoop.FindObjects(typeof(T)))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type) => new List<Object>(EngineLoop.FindObjects(type)).ToArray();
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool enableCalled;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        internal override string GetName() => owner != null ? owner.name : base.GetName();

        internal override void SetName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public Component GetComponent(string type) => owner.GetComponent(type);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public Component[] GetComponents(Type type) => owner.GetComponents(type);

        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type) => owner.GetComponentInChildren(type);

        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => owner.GetComponentsInChildren(type, includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => owner.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => owner.SendMessage(methodName, value);

        public void SendMessage(string methodName, SendMessageOptions options) => owner.SendMessage(methodName, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => owner.SendMessage(methodName, value, options);

        // Engine-side lifecycle of the stand-in's own components (user scripts are called by name).
        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineOnEnable()
        {
        }

        internal virtual void EngineOnDisable()
        {
        }

        internal virtual void EngineOnDestroy()
        {
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                EngineLoop.OnEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = EngineLoop.FindMethod(GetType(), methodName, 0);
            if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, routine);

        public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, routine);

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, methodName);

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);

        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.ScriptableObjectCreated(so);
            return so;
        }
    }

    // Instantiate: copies a GameObject tree with its components, the way the engine's serializer does:
    // user scripts' serialized fields (public or [SerializeField], of serializable types) are copied,
    // [Serializable] classes, arrays and lists by value, references to objects inside the copied tree
    // pointed at their copies; the stand-in's own components copy all their state.
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                var map = new Dictionary<Object, Object> { [so] = copy };
                CopyFields(so, copy, typeof(ScriptableObject), map);
                copy.name = so.name + "(Clone)";
                EngineLoop.ScriptableObjectCreated(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var objectMap = new Dictionary<Object, Object>();
            var pairs = new List<(GameObject from, GameObject to)>();
            GameObject root = CopyTree(source, objectMap, pairs);
            foreach ((GameObject from, GameObject to) in pairs)
            {
                for (int i = 1; i < from.components.Count; i++)
                {
                    Component c = from.components[i];
                    CopyFields(c, to.components[i], typeof(Component), objectMap);
                }
            }
            root.name = source.name + "(Clone)";

            Transform rt = root.transform;
            Transform st = source.transform;
            if (parent != null)
            {
                if (position.HasValue)
                {
                    rt.SetParentInternal(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (worldSpace)
                {
                    rt.SetParentInternal(parent, false);
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
                else
                {
                    rt.SetParentInternal(parent, false);
                }
            }
            else if (position.HasValue)
            {
                rt.localPosition = position.Value;
                rt.localRotation = rotation.Value;
            }
            else if (st.parent != null)
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
            }

            SceneData scene = parent != null ? parent.gameObject.sceneData : SceneManager.SceneForNewObjects;
            foreach ((GameObject from, GameObject to) in pairs)
            {
                to.sceneData = scene;
                if (scene != null)
                {
                    EngineLoop.RegisterObject(to);
                }
            }
            foreach ((GameObject from, GameObject to) in pairs)
            {
                if (to.IsLive)
                {
                    EngineLoop.Activate(to);
                }
            }
            return original is Component oc ? objectMap[oc] : root;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<(GameObject, GameObject)> pairs)
        {
            var copy = new GameObject(source, source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            pairs.Add((source, copy));
            for (int i = 1; i < source.components.Count; i++)
            {
                Component c = source.components[i];
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = copy;
                copy.components.Add(cc);
                map[c] = cc;
                EngineLoop.TrackComponent(cc);
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, pairs);
                childCopy.transform.SetParentInternal(copy.transform, false);
            }
            return copy;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] CopiedFields(Type type, Type stopAt)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != stopAt && t != typeof(Object); t = t.BaseType)
                {
                    if (t == typeof(MonoBehaviour))
                    {
                        continue;
                    }
                    bool engineType = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly && !engineType || f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        if (engineType || IsSerializedField(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                FieldInfo[] result = list.ToArray();
                fieldCache[type] = result;
                return result;
            }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            if (t.Assembly == typeof(Object).Assembly)
            {
                return !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface;
            }
            if (t.IsGenericTypeDefinition || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.IsValueType || t.Assembly != typeof(object).Assembly);
        }

        static bool IsSerializableElement(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        static void CopyFields(object from, object to, Type stopAt, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(from.GetType(), stopAt))
            {
                object value = f.GetValue(from);
                Type ft = f.FieldType;
                bool plainLibraryObject = !ft.IsValueType && ft != typeof(string) && !ft.IsArray && ft.Assembly == typeof(object).Assembly &&
                                          !(ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>));
                if (f.DeclaringType.Assembly == typeof(Object).Assembly && (typeof(Delegate).IsAssignableFrom(ft) || plainLibraryObject))
                {
                    // The copy keeps what its constructor made (its own dictionaries, no run-time delegates).
                    continue;
                }
                f.SetValue(to, CopyValue(value, map, 0));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10 || t.IsValueType && t.Assembly == typeof(Object).Assembly)
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var source = (IList)value;
                var copy = (IList)Activator.CreateInstance(t, source.Count);
                foreach (object item in source)
                {
                    copy.Add(CopyValue(item, map, depth + 1));
                }
                return copy;
            }
            if (value is Events.UnityEventBase ev)
            {
                // Persistent listeners are copied (their targets inside the tree pointed at the copies); run-time ones are not.
                var copy = (Events.UnityEventBase)Activator.CreateInstance(t, true);
                for (int i = 0; i < ev.persistent.Count; i++)
                {
                    Delegate d = ev.persistent[i];
                    if (d.Target is Object target && map.TryGetValue(target, out Object mapped))
                    {
                        d = Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
                    }
                    copy.AddPersistent(d);
                    copy.persistentStates[i] = ev.persistentStates[i];
                }
                return copy;
            }
            if (!IsSerializableType(t) || t.Assembly == typeof(object).Assembly)
            {
                return value;
            }
            object result = t.IsValueType ? value : CreateLike(t);
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.IsDefined(typeof(NonSerializedAttribute), false) && (t.Assembly == typeof(Object).Assembly || IsSerializedField(f)))
                {
                    f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
                }
            }
            return result;
        }

        static object CreateLike(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
