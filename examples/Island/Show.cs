// The host's "show" command: prints the active objects with their components' state (the renderer's stand-in).
using System;
using System.Collections.Generic;
using System.Globalization;
using IXBERO.Scheduling;
using UnityEngine;

public static class Show {
    /// <summary>
    /// A component's interesting state by component type (base types apply to subclasses). Areas add theirs,
    /// e.g. Show.Printers[typeof(UILabel)] = c => ((UILabel)c).text.
    /// </summary>
    public static readonly Dictionary<Type, Func<Component, string>> Printers = new Dictionary<Type, Func<Component, string>> {
        { typeof(Timing), c => string.Format(CultureInfo.InvariantCulture, "time {0:0.0} scale {1}", ((Timing)c).GameTime, ((Timing)c).GameScale) },
    };

    /// <summary>Prints the object at path and its active children, or every active scene root when path is empty.</summary>
    public static void Print(string path) {
        if (path.Length > 0) {
            GameObject go = GameObject.Find(path);
            if (go == null) Console.WriteLine("No active object " + path);
            else Print(go, "");
            return;
        }
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>()) {
            if (t.parent == null) Print(t.gameObject, "");
        }
    }

    private static void Print(GameObject go, string indent) {
        List<string> parts = new List<string>();
        foreach (Component c in go.GetComponents<Component>()) {
            if (c is Transform) continue;
            string part = c.GetType().Name;
            Behaviour b = c as Behaviour;
            if (b != null && !b.enabled) part += " (disabled)";
            for (Type t = c.GetType(); t != null; t = t.BaseType) {
                Func<Component, string> printer;
                if (Printers.TryGetValue(t, out printer)) {
                    part += ": " + printer(c);
                    break;
                }
            }
            parts.Add(part);
        }
        Console.WriteLine(indent + go.name + (parts.Count > 0 ? " [" + string.Join(", ", parts) + "]" : ""));
        for (int i = 0; i < go.transform.childCount; i++) {
            GameObject child = go.transform.GetChild(i).gameObject;
            if (child.activeSelf) Print(child, indent + "  ");
        }
    }
}
