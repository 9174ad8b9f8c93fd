// Stand-in for Unity's Instantiate copy: the whole hierarchy, each serialised field (public or [SerializeField], not [NonSerialized]) copied deep, references into the copied hierarchy pointing at the copy; a copied or added component gets Unity's serialised defaults (a new instance for a null [Serializable] class field, "" for a string, an empty list or array).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal sealed class Cloner
    {
        /// <summary>
        /// Keyed by reference, so a plain [Serializable] object reached through two fields is
        /// copied once and stays shared; Unity's serialiser gives each field its own copy.
        /// </summary>
        private readonly Dictionary<object, object> _map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var cloner = new Cloner();
            switch (original)
            {
                case GameObject go:
                    return cloner.CloneHierarchy(go, parent, worldPositionStays);
                case Component component:
                    cloner.CloneHierarchy(component.gameObject, parent, worldPositionStays);
                    return (Object)cloner._map[component];
                default:
                    var copy = (Object)cloner.CopyObject(original);
                    FillDefaults(copy);
                    copy.name = original.name + "(Clone)";
                    return copy;
            }
        }

        private GameObject CloneHierarchy(GameObject original, Transform parent, bool worldPositionStays)
        {
            var copy = CreateShell(original);
            copy.name = original.name + "(Clone)";
            foreach (var pair in _map.ToArray())
                if (pair.Key is Component source && !(source is Transform))
                {
                    CopyFields(source, pair.Value, source.GetType());
                    FillDefaults(pair.Value);
                }
            var active = copy.activeSelf;
            copy.SetActiveSilently(false);
            copy.transform.SetParent(parent, worldPositionStays);
            copy.SetActiveSilently(active);
            if (copy.activeInHierarchy) Engine.ActivationChanged(copy, true);
            return copy;
        }

        private GameObject CreateShell(GameObject original)
        {
            var copy = new GameObject(original.name, original.transform.GetType()) { tag = original.tag };
            _map[original] = copy;
            _map[original.transform] = copy.transform;
            CopyFields(original.transform, copy.transform, original.transform.GetType());
            foreach (var component in original.Components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(clone);
                _map[component] = clone;
            }
            copy.SetActiveSilently(original.activeSelf);
            foreach (var child in original.transform.children)
            {
                var childCopy = CreateShell(child.gameObject);
                childCopy.transform.SetParentSilently(copy.transform);
            }
            return copy;
        }

        private object CopyObject(object source)
        {
            var type = source.GetType();
            object copy;
            try
            {
                copy = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                copy = RuntimeHelpers.GetUninitializedObject(type);
            }
            _map[source] = copy;
            if (source is ISerializationCallbackReceiver before) before.OnBeforeSerialize();
            CopyFields(source, copy, type);
            if (copy is ISerializationCallbackReceiver after) after.OnAfterDeserialize();
            return copy;
        }

        private void CopyFields(object source, object target, Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (IsSerialized(field) && IsCopyable(field.FieldType, field))
                    field.SetValue(target, CopyValue(field.GetValue(source)));
        }

        internal static void FillDefaults(object target, int depth = 0)
        {
            // Filling stops past nesting depth 7, while Unity's serialiser goes down to a depth of
            // 10.
            if (depth > 7) return;
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var type = field.FieldType;
                if (!IsSerialized(field) || field.IsDefined(typeof(SerializeReference)) || type.IsValueType || typeof(Object).IsAssignableFrom(type) ||
                    !IsCopyable(type, null)) continue;
                var value = field.GetValue(target);
                if (value == null)
                {
                    if (type == typeof(string)) value = "";
                    else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) continue;
                    else value = Activator.CreateInstance(type, true);
                    field.SetValue(target, value);
                }
                if (type != typeof(string) && !(value is IEnumerable)) FillDefaults(value, depth + 1);
            }
        }

        internal static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && !field.IsNotSerialized &&
            (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference)));

        private static bool IsCopyable(Type type, FieldInfo field)
        {
            if (field != null && field.IsDefined(typeof(SerializeReference))) return true;
            if (type.IsArray) return IsCopyable(type.GetElementType(), null);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsCopyable(type.GetGenericArguments()[0], null);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) ||
                   (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !type.IsInterface &&
                    (type.IsValueType || !type.Namespace?.StartsWith("System") == true));
        }

        private object CopyValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string _:
                    return value;
                case Object unityObject:
                    return _map.TryGetValue(unityObject, out var mapped) ? mapped : unityObject;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsValueType)
            {
                CopyFields(value, value, type);
                return value;
            }
            if (_map.TryGetValue(value, out var known)) return known;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i)), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) copy.Add(CopyValue(item));
                return copy;
            }
            return CopyObject(value);
        }
    }
}
