// The host's stand-in for the editor's scene files: fills a component's serialized references as the scenes would.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Callers fill Shared before calling Wire, because each field is resolved against Shared at
    /// the moment it is filled; fields that already hold a live object are never overwritten, so a
    /// second Wire only touches fields still empty.
    /// </summary>
    public static class Wiring
    {
        // Optional fields of the framework that the scenes leave empty.
        static readonly HashSet<string> LeftEmpty = new HashSet<string> { "m_FirstSelected", "m_CustomChildRoot" };

        // The scene's controllers and services: a field of their type is set to the one object of that type.
        public static readonly List<Component> Shared = new List<Component>();

        /// <summary>
        /// Looks the full type name up only in the assembly that holds SystemConfigHolder; an
        /// unknown name gives null.
        /// </summary>
        public static Type Find(string typeName)
        {
            return typeof(SystemConfigHolder).Assembly.GetType(typeName);
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // Walks from the most derived type up the base chain and stops before MonoBehaviour,
            // so Unity's own fields are never yielded, and DeclaredOnly yields each level's fields
            // once.
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public fields count unless marked NonSerialized; private and protected ones
                    // count only with SerializeField.
                    if (field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute)) : field.IsDefined(typeof(SerializeField), true))
                    {
                        yield return field;
                    }
                }
            }
        }

        public static void Set(Component component, string fieldName, object value)
        {
            // Fields come most-derived first, so a derived field that hides a base field of the
            // same name is the one set; a field that exists but is not serialized still throws.
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                if (field.Name == fieldName)
                {
                    field.SetValue(component, value);
                    return;
                }
            }
            throw new ArgumentException(component.GetType().Name + " has no field " + fieldName);
        }

        public static object Get(Component component, string fieldName)
        {
            // Null means either no such serialized field or a field holding null.
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                if (field.Name == fieldName)
                {
                    return field.GetValue(component);
                }
            }
            return null;
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name, components);
            // Passing false keeps the new child's local position, rotation and scale at their
            // defaults under the parent.
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        // Fills every empty serialized reference of each component under root: the shared object of that type where
        // there is one, else a child named after the field that carries a component of that type (wired in turn).
        public static void Wire(GameObject root, int depth = 0)
        {
            // A component's fields are filled before its children are visited, so children made
            // while filling them are wired by the recursion below.
            foreach (Component component in root.GetComponents<Component>())
            {
                WireComponent(component, depth);
            }
            // Objects six levels below root are still wired, but their own children are not, which
            // also bounds chains of generated children.
            if (depth < 6)
            {
                // The copy fixes the set of children before any of them is wired.
                foreach (Transform child in new List<Transform>(Children(root.transform)))
                {
                    Wire(child.gameObject, depth + 1);
                }
            }
        }

        static IEnumerable<Transform> Children(Transform transform)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                yield return transform.GetChild(i);
            }
        }

        static void WireComponent(Component component, int depth)
        {
            // Components whose type comes from another assembly are left as they are.
            if (component.GetType().Assembly != typeof(SystemConfigHolder).Assembly)
            {
                return;
            }
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                // Non-object fields, and arrays or lists of objects, are skipped.
                if (LeftEmpty.Contains(field.Name) || !typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }
                UnityEngine.Object current = field.GetValue(component) as UnityEngine.Object;
                // Unity's equality treats a destroyed object as null, so such a reference is
                // replaced too.
                if (current != null)
                {
                    continue;
                }
                // Resolve may return null, leaving the field empty.
                field.SetValue(component, Resolve(component, field));
            }
        }

        static UnityEngine.Object Resolve(Component owner, FieldInfo field)
        {
            Type type = field.FieldType;
            if (owner is Framework.UI.UIViewController controller && type.IsInstanceOfType(controller.RootView))
            {
                // the controller's own view
                return controller.RootView;
            }
            // The owner itself and destroyed entries never count as matches.
            List<Component> shared = Shared.FindAll(c => c != null && c != owner && type.IsInstanceOfType(c));
            // Example: with two shared objects of the field's type the field stays null; a
            // controller-typed field with no shared match also stays null instead of getting a
            // generated child.
            if (shared.Count > 0 || typeof(Framework.UI.UIViewController).IsAssignableFrom(type))
            {
                // several of that type: the scene says which
                return shared.Count == 1 ? shared[0] : null;
            }
            if (type == typeof(GameObject))
            {
                return Child(owner.gameObject, field.Name);
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // Asking for RectTransform creates the child with one; any other Transform field
                // gets the child's plain transform.
                return type == typeof(RectTransform) ? Child(owner.gameObject, field.Name, type).transform : Child(owner.gameObject, field.Name).transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                // The added component sits on a child of the owner, so Wire reaches and fills it
                // in turn.
                return type.IsAbstract ? null : Child(owner.gameObject, field.Name, type).GetComponent(type);
            }
            if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                return new Texture2D(1, 1);
            }
            if (type == typeof(Sprite))
            {
                return new Sprite { name = field.Name };
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find("UI/Default"));
            }
            // Any other asset type stays empty.
            return null;
        }
    }
}
