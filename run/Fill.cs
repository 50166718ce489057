// Fills the references a Unity scene or prefab would hold and the builder leaves unset: every
// public or [SerializeField] field of a game component (and of the [Serializable] classes it holds)
// whose type is a Component or GameObject and that is still null gets the one scene object of a
// shared type, a child already named after the field, or a new child named after the field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Fill
{
    /// Scene objects that a field of their type refers to instead of getting a new child.
    public static readonly List<Component> Shared = new List<Component>();
    /// Fields ("Type.field") the scene leaves empty: the code finds or sets them itself.
    public static readonly HashSet<string> Leave = new HashSet<string> {
        "StoryLayout.mapCameraVieportScaler", "StoryLayout.backgroundCanvasGroup_extra_iphone", "StoryLayout.backgroundLayout_ipad",
        "StoryElementView.text", "StoryElementView.textmp", "StoryElementView.layoutElement", "MapPathLabel.mapPath",
    };

    static readonly Assembly Game = typeof(Main).Assembly;
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// Fills every game component under root, children first created by the filling included.
    public static void All(GameObject root, int depth = 3)
    {
        foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
            Component(c, null, depth);
    }

    /// Fills one component; new children go under `under` (default: its own object).
    public static void Component(Component c, GameObject under = null, int depth = 3)
    {
        Object(c, under ?? c.gameObject, depth, new HashSet<Type> { c.GetType() });
    }

    static void Object(object owner, GameObject go, int depth, HashSet<Type> chain)
    {
        for (var t = owner.GetType(); t != null && t.Assembly == Game; t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(HideInInspector)))
                    continue;
                var value = f.GetValue(owner);
                var ft = f.FieldType;
                if (typeof(UnityEngine.Object).IsAssignableFrom(ft))
                {
                    if (depth <= 0 || (value as UnityEngine.Object) != null || Leave.Contains(t.Name + "." + f.Name))
                        continue;
                    var made = Make(ft, f.Name, owner, go, depth, chain);
                    if (made != null)
                        f.SetValue(owner, made);
                }
                else if (value is IList list && !(value is string))
                {
                    foreach (var item in list)
                        if (item != null && Plain(item.GetType()))
                            Object(item, go, depth, chain);
                }
                else if (value != null && Plain(ft))
                    Object(value, go, depth, chain);
            }
    }

    // A class Unity serializes by value (the stand-in gives each field a default instance).
    static bool Plain(Type t)
    {
        return t.IsClass && t.Assembly == Game && t.IsDefined(typeof(SerializableAttribute), false);
    }

    static UnityEngine.Object Make(Type ft, string name, object owner, GameObject go, int depth, HashSet<Type> chain)
    {
        if (ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || ft == typeof(UnityEngine.Object))
            return null;
        var shared = Shared.FirstOrDefault(s => s != null && ft.IsInstanceOfType(s));
        if (shared != null)
            return shared;
        if (ft == typeof(GameObject))
            return Named(go, name, typeof(Transform))?.gameObject ?? Scene.UI(name, go.transform);
        // Pooled objects and story views come from pools and prefabs at run time, never from the scene.
        if (!typeof(Component).IsAssignableFrom(ft) || IsSingleton(ft) || chain.Any(ft.IsAssignableFrom)
            || typeof(IPoolable).IsAssignableFrom(ft) || typeof(StoryElementView).IsAssignableFrom(ft))
            return null;
        // `canvasGroup` of type CanvasGroup and the like: the one on the owner's own object.
        var own = string.Equals(name, ft.Name, StringComparison.OrdinalIgnoreCase) ? go.GetComponent(ft) : null;
        if (own != null && (object)own != owner)
            return own;
        var found = Named(go, name, ft);
        if (found != null)
            return found;
        var type = Concrete(ft);
        if (type == null)
            return null;
        var child = Scene.UI(name, go.transform);
        var c = typeof(Transform).IsAssignableFrom(type) ? child.transform : Scene.Add(child, type);
        if (c is Button)
            Scene.Label(child, name);
        Object(c, child, depth - 1, new HashSet<Type>(chain) { type });
        return c;
    }

    static Component Named(GameObject go, string name, Type t)
    {
        return go.GetComponentsInChildren(t, true)
            .FirstOrDefault(c => string.Equals(c.gameObject.name, name, StringComparison.OrdinalIgnoreCase) && c.gameObject != go);
    }

    static bool IsSingleton(Type t)
    {
        for (; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MonoSingleton<>) || t == typeof(MainState))
                return true;
        return false;
    }

    static Type Concrete(Type t)
    {
        if (!t.IsAbstract)
            return t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) ? null : t;
        if (t.IsAssignableFrom(typeof(TextMeshProUGUI))) return typeof(TextMeshProUGUI);
        if (t.IsAssignableFrom(typeof(Image))) return typeof(Image);
        if (t.IsAssignableFrom(typeof(VerticalLayoutGroup))) return typeof(VerticalLayoutGroup);
        if (t.IsAssignableFrom(typeof(Button))) return typeof(Button);
        return null;
    }
}
