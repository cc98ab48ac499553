using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds what a scene or prefab file would hold: an object with its root component types, in
    /// which every serialized reference field left null gets a blank object of its type (an existing
    /// component of that type in the same tree first, but a UI element of its own), a blank list, or
    /// an empty string.
    /// </summary>
    public static class SceneBuilder
    {
        /// <summary>Fields ("Type.field") a scene or prefab file leaves empty: the code sets them when it makes the object.</summary>
        public static readonly HashSet<string> LeftEmpty = new HashSet<string>();

        /// <summary>Builds a template (out of the scene) from its root component types.</summary>
        public static GameObject BuildTemplate(string name, params Type[] types)
        {
            GameObject tRoot = EngineHost.MarkAsPrefab(new GameObject(name, NeedsRect(types) ? new[] { typeof(RectTransform) } : Type.EmptyTypes));
            AddComponents(tRoot, types);
            return FillAll(tRoot);
        }

        /// <summary>Builds a scene template: a holder of root objects, each given as a name and its component types.</summary>
        public static GameObject BuildScene(string name, params (string name, Type[] types)[] roots)
        {
            GameObject tHolder = EngineHost.MarkAsPrefab(new GameObject(name));
            foreach (var tRoot in roots)
            {
                // "Parent/Name" puts the object under an earlier one.
                int tSlash = tRoot.name.LastIndexOf('/');
                Transform tParent = tSlash < 0 ? tHolder.transform : tHolder.transform.Find(tRoot.name.Substring(0, tSlash));
                GameObject tObject = new GameObject(tRoot.name.Substring(tSlash + 1), NeedsRect(tRoot.types) ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
                tObject.transform.SetParent(tParent, false);
                AddComponents(tObject, tRoot.types);
                if (tObject.GetComponent<Camera>() != null && tObject.name == "Main Camera")
                {
                    tObject.tag = "MainCamera";
                }
            }
            return FillAll(tHolder);
        }

        /// <summary>Adds a component where the scene file has it on an object that filling made, and fills it.</summary>
        public static T Add<T>(GameObject root, Component on) where T : Component
        {
            T tComponent = on.GetComponent<T>() ?? (T)AddComponent(on.gameObject, typeof(T));
            Fill(root, tComponent, 0);
            return tComponent;
        }

        static void AddComponents(GameObject go, Type[] types)
        {
            foreach (Type t in types)
            {
                if (go.GetComponent(t) == null)
                {
                    AddComponent(go, t);
                }
            }
        }

        static GameObject FillAll(GameObject root)
        {
            foreach (Component tComponent in root.GetComponentsInChildren<Component>(true))
            {
                Fill(root, tComponent, 0);
            }
            return root;
        }

        static bool NeedsRect(Type[] types)
        {
            foreach (Type t in types)
            {
                if (typeof(MonoBehaviour).IsAssignableFrom(t) && !t.Name.EndsWith("SceneManager") && !Is3d(t))
                {
                    return true;
                }
            }
            return false;
        }

        static bool Is3d(Type t)
        {
            return typeof(Camera).IsAssignableFrom(t) || typeof(Renderer).IsAssignableFrom(t) || typeof(Collider).IsAssignableFrom(t)
                || typeof(ParticleSystem).IsAssignableFrom(t) || t.Namespace == "PicaVoxel" || t == typeof(Animation) || t == typeof(Transform);
        }

        static Component AddComponent(GameObject go, Type t)
        {
            Component tComponent = go.AddComponent(t);
            if (tComponent is ParticleSystem)
            {
                go.GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material((Shader)null);
            }
            else if (tComponent is Renderer tRenderer)
            {
                tRenderer.sharedMaterial = new Material((Shader)null);
            }
            return tComponent;
        }

        static void Fill(GameObject root, object target, int depth)
        {
            if (depth > 6)
            {
                return;
            }
            for (Type t = target.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo tField in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(tField) || tField.GetValue(target) != null)
                    {
                        continue;
                    }
                    object tValue = Blank(root, target, tField.FieldType, tField.Name, depth);
                    if (tValue != null)
                    {
                        tField.SetValue(target, tValue);
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute))
                || field.IsDefined(typeof(HideInInspector)) || typeof(Delegate).IsAssignableFrom(field.FieldType)
                || LeftEmpty.Contains(field.DeclaringType.Name + "." + field.Name))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField));
        }

        static object Blank(GameObject root, object owner, Type type, string name, int depth)
        {
            if (type == typeof(string))
            {
                return string.Empty;
            }
            if (type.IsArray)
            {
                // Unity serializes no multi-dimensional array: such a field stays null.
                return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Material))
            {
                return new Material((Shader)null);
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve();
            }
            GameObject tParent = owner is Component tOwner ? tOwner.gameObject : root;
            if (type == typeof(GameObject))
            {
                return Child(tParent, name, false).gameObject;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return Child(tParent, name, type == typeof(RectTransform) || tParent.transform is RectTransform);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Type tConcrete = Concrete(type);
                if (tConcrete == null)
                {
                    return null;
                }
                foreach (Component tExisting in root.GetComponentsInChildren<Component>(true))
                {
                    // Each camera field is a camera of its own: a UI or render camera is not the main one. Each UI
                    // element field (a text, an image) is an element of its own, as a prefab holds it.
                    if (tConcrete.IsInstanceOfType(tExisting) && tConcrete != typeof(Camera) && !typeof(Graphic).IsAssignableFrom(tConcrete))
                    {
                        return tExisting;
                    }
                }
                GameObject tObject = Child(tParent, name, !Is3d(tConcrete)).gameObject;
                Component tNew = AddComponent(tObject, tConcrete);
                Fill(root, tNew, depth + 1);
                return tNew;
            }
            if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null
                && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(IEnumerable).IsAssignableFrom(type))
            {
                object tValue = Activator.CreateInstance(type);
                Fill(root, tValue, depth + 1);
                return tValue;
            }
            return null;
        }

        static Type Concrete(Type type)
        {
            if (!type.IsAbstract)
            {
                return type;
            }
            if (type == typeof(Graphic))
            {
                return typeof(Image);
            }
            if (type == typeof(Renderer))
            {
                return typeof(MeshRenderer);
            }
            if (type == typeof(Collider))
            {
                return typeof(BoxCollider);
            }
            return null;
        }

        static Transform Child(GameObject parent, string name, bool rect)
        {
            GameObject tChild = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            tChild.transform.SetParent(parent.transform, false);
            return tChild.transform;
        }
    }
}
