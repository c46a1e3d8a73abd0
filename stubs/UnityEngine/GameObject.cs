// Stand-in for the Unity engine: GameObject, holding a Transform and components, living in the
// active scene (or kept across loads, or as a prefab asset that is never updated).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;
        internal bool isAsset;
        private bool active = true;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            Runtime.objects.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Scene scene => isAsset ? default : kept ? Scene.Kept : Runtime.activeScene;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy) Runtime.ActivationChanged(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            Runtime.Activate(component);
            return component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            Cloner.FillSerializedDefaults(component);
            components.Add(component);
            return component;
        }

        private IEnumerable<T> Own<T>() => components.Where(c => c.IsAlive).OfType<T>();

        // As in the editor, a missing component comes back as a "fake null": an object of the
        // asked type that equals null through UnityEngine.Object's == but not through ?? or ?.
        public T GetComponent<T>() => Own<T>().FirstOrDefault() is T found ? found : FakeNull<T>();
        public T[] GetComponents<T>() => Own<T>().ToArray();

        private T FakeNull<T>()
        {
            if (!typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsAbstract) return default;
            var fake = (Component)Activator.CreateInstance(typeof(T), true);
            (fake.owner, fake.destroyed) = (this, true);
            return (T)(object)fake;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = Own<T>().FirstOrDefault();
            return component != null;
        }

        /// <summary>
        /// Every ancestor is searched here whether active or not, whereas Unity's
        /// GetComponentInParent&lt;T&gt;() skips inactive GameObjects unless includeInactive is
        /// passed.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.Own<T>().FirstOrDefault();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) found.AddRange(Own<T>());
            foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Runtime.objects.FirstOrDefault(o => Runtime.IsLive(o) && o.tag == tag);
    }
}
