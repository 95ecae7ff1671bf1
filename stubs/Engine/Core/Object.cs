// Stand-in for Unity's UnityEngine.Object: names, identity, destruction (at frame end) and the object finders.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID,
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include,
    }

    public partial class Object
    {
        private static int _nextInstanceId;
        private readonly int _instanceId = ++_nextInstanceId;
        private string _name = "";

        internal bool IsDestroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.IsDestroyed;
            bool bNull = b is null || b.IsDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;

        public override int GetHashCode() => _instanceId;

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Engine.QueueDestroy(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // For a child object, this stub moves its root along with it, while Unity only
                // warns that DontDestroyOnLoad works for root GameObjects and leaves the object
                // where it is.
                Engine.MoveToScene(go.transform.root.gameObject, Engine.DontDestroyScene);
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            // sortMode is ignored here, so asking for InstanceID gives no sorting, while Unity
            // returns the objects sorted by instance ID.
            return Engine.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include, includeAssets: false).ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        }

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            List<T> found = Engine.FindObjects<T>(findObjectsInactive == FindObjectsInactive.Include, includeAssets: false);
            return found.Count > 0 ? found[0] : null;
        }
    }

    public static class Resources
    {
        // Every live object, inactive ones and assets included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.FindObjects<T>(includeInactive: true, includeAssets: true).ToArray();
        }
    }
}
