/*
 * Stand-in for the Unity engine, which is not rebuilt here: objects with Unity's destroyed-equals-
 * null rule, game objects with components and a transform tree, Instantiate and Destroy, the
 * rect and vector values the mod reads, LayoutGroup, and UnityEvents with persistent and runtime
 * listeners. Nothing is drawn.
 */
using System.Collections;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        private bool _destroyed;

        public virtual string name { get; set; }

        private static bool IsAlive(Object o) => o is not null && !o._destroyed;

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b) => IsAlive(a) ? ReferenceEquals(a, b) : !IsAlive(b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Copies the object, its children and their components. Fields that referred inside the
        /// copied tree point at the copies; each UnityEvent keeps only its persistent listeners.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            CopyTree(original, copies);
            foreach (var copy in copies.Values)
            {
                Remap(copy, copies);
            }
            var root = (GameObject)copies[original];
            root.transform.SetParent(parent, false);
            return root;
        }

        private static void CopyTree(GameObject original, Dictionary<Object, Object> copies)
        {
            foreach (var item in original.Components.Prepend<Object>(original))
            {
                var copy = (Object)item.MemberwiseClone();
                copy.Pointer = NextPointer();
                copies[item] = copy;
            }
            foreach (var child in original.transform.Children)
            {
                CopyTree(child.gameObject, copies);
            }
        }

        private static void Remap(Object copy, Dictionary<Object, Object> copies)
        {
            object Mapped(object value) => value is Object o && copies.TryGetValue(o, out var mapped) ? mapped : value;
            for (var type = copy.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(copy);
                    if (value is Events.UnityEventBase unityEvent)
                    {
                        field.SetValue(copy, unityEvent.CopyPersistent());
                    }
                    else if (value is IList list)
                    {
                        var fresh = (IList)Activator.CreateInstance(list.GetType());
                        foreach (var item in list)
                        {
                            fresh.Add(Mapped(item));
                        }
                        field.SetValue(copy, fresh);
                    }
                    else
                    {
                        field.SetValue(copy, Mapped(value));
                    }
                }
            }
        }

        /// <summary>
        /// Destroys at once: a GameObject with its children, each component receiving OnDestroy as
        /// Unity's message; a component is removed from its object.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                foreach (var child in gameObject.transform.Children.ToList())
                {
                    Destroy(child.gameObject);
                }
                foreach (var component in gameObject.Components.ToList())
                {
                    Destroy(component);
                }
            }
            else if (obj is Component component)
            {
                component.GetType()
                    .GetMethod("OnDestroy", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(component, null);
                component.gameObject.Components.Remove(component);
            }
            // Unity only completes a Destroy after the current frame's update, not during the call
            // as here.
            obj._destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> Components = new();

        public GameObject(string name)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform, but this stub gives every object a
            // RectTransform, so each one carries anchoredPosition and rect.
            transform = AddComponent<RectTransform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// This only stores the flag, whereas Unity also raises OnEnable or OnDisable on the
        /// object's scripts and changes what activeInHierarchy reports for its children.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // Unity calls Awake and OnEnable on an added script, but this stub only constructs the
            // component and records its owner.
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => Components.OfType<T>().FirstOrDefault();

        public List<T> GetComponents<T>() where T : Component => Components.OfType<T>().ToList();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public List<T> GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new();

        public Transform parent { get; private set; }
        public int childCount => Children.Count;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored here, whereas Unity, when it is true, adjusts the
            // local position so the world position is kept.
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public Transform GetChild(int index) => Children[index];

        public int GetSiblingIndex() => parent?.Children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            parent.Children.Remove(this);
            parent.Children.Insert(Math.Min(index, parent.Children.Count), this);
        }

        /// <summary>Finds a descendant by a path of names such as "a/b", or null.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var name in path.Split('/'))
            {
                current = current?.Children.FirstOrDefault(child => child.name == name);
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        /// <summary>
        /// This is a settable field here, whereas in Unity rect is read-only and computed from the
        /// anchors, size and pivot.
        /// </summary>
        public Rect rect;
    }

    public struct Vector2(float x, float y)
    {
        public float x = x;
        public float y = y;

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);

        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Rect(float width, float height)
    {
        public float width = width;
        public float height = height;

        public Vector2 size => new(width, height);
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// This is empty here, whereas Unity's layout groups position and size their child rect
    /// transforms.
    /// </summary>
    public class LayoutGroup : MonoBehaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public enum UnityEventCallState
    {
        Off,
        RuntimeOnly,
    }

    public abstract class UnityEventBase
    {
        private List<(Delegate Call, UnityEventCallState State)> _persistent = new();
        private protected List<Delegate> Runtime = new();

        public int GetPersistentEventCount() => _persistent.Count;

        public void SetPersistentListenerState(int index, UnityEventCallState state)
            => _persistent[index] = (_persistent[index].Call, state);

        /// <summary>Adds a listener as a prefab's serialized one would be.</summary>
        public void AddPersistentListener(Delegate call) => _persistent.Add((call, UnityEventCallState.RuntimeOnly));

        /// <summary>Persistent listeners that are not Off, then runtime ones.</summary>
        private protected IEnumerable<Delegate> Calls()
            => _persistent.Where(listener => listener.State != UnityEventCallState.Off)
                .Select(listener => listener.Call)
                .Concat(Runtime.ToList());

        /// <summary>The copy Instantiate gives: persistent listeners with their states, no runtime ones.</summary>
        internal UnityEventBase CopyPersistent()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy._persistent = new(_persistent);
            copy.Runtime = new();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Runtime.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }
}
