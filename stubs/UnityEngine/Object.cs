// Stand-in for UnityEngine.Object: names, instance ids, Unity's null rules, Instantiate (whole hierarchy) and Destroy (at the end of the frame).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _lastInstanceId;
        [NonSerialized] internal int instanceId = ++_lastInstanceId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name ?? GetType().Name;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a.destroyed;
            var bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Instantiate(original, parent, worldPositionStays);

        /// <summary>
        /// The rotation argument is not applied: only the position is set on the copy's transform,
        /// whereas Unity also sets its rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var copy = Instantiate(original, parent);
            var transform = copy is GameObject go ? go.transform : (copy as Component)?.transform;
            if (transform != null) transform.position = position;
            return copy;
        }

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false);

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);

        public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            GameObject.All.Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.Components).OfType<T>().ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }
}
