// Stand-in for NGUI's input side: UIButton (runs its On Click list when enabled), EventDelegate (a method
// picked on a component, as the inspector wires it), UIInput (a text field's value) and UICamera, which hands
// a press that hits no widget to UICamera.fallThrough; the host hands it the device's presses, keys and wheel.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate {
    public MonoBehaviour target;
    public string methodName;

    public EventDelegate(MonoBehaviour target, string methodName) {
        this.target = target;
        this.methodName = methodName;
    }

    public void Execute() {
        MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
        method.Invoke(target, null);
    }
}

public class UIButton : MonoBehaviour {
    public List<EventDelegate> onClick = new List<EventDelegate>();
    private bool _collider = true;

    /// <summary>A disabled button neither takes clicks nor counts as enabled.</summary>
    public bool isEnabled {
        get { return enabled && _collider; }
        set { _collider = value; }
    }

    void OnClick() {
        if (!isEnabled) return;
        foreach (EventDelegate d in onClick.ToArray()) d.Execute();
    }
}

public class UIInput : MonoBehaviour {
    public string value = string.Empty;
}

public class UICamera : MonoBehaviour {
    /// <summary>Receives the presses that hit no widget.</summary>
    public static GameObject fallThrough;

    /// <summary>A press going down on the widget at path, or on nothing (the game world) when path names none.</summary>
    public void Press(string path) {
        Notify(path, true);
    }

    public void Release(string path) {
        Notify(path, false);
    }

    /// <summary>A key of the device going down, e.g. Escape (Android's back key).</summary>
    public void Key(string keyName) {
        Input.ReportKeyDown((KeyCode)System.Enum.Parse(typeof(KeyCode), keyName));
    }

    /// <summary>The mouse wheel or a pinch, as the "Mouse ScrollWheel" axis.</summary>
    public void Scroll(string amount) {
        Input.ReportAxis("Mouse ScrollWheel", float.Parse(amount, System.Globalization.CultureInfo.InvariantCulture));
    }

    private static void Notify(string path, bool isDown) {
        GameObject hit = string.IsNullOrEmpty(path) ? null : GameObject.Find(path);
        GameObject receiver = hit != null ? hit : fallThrough;
        if (receiver != null) receiver.SendMessage("OnPress", isDown, SendMessageOptions.DontRequireReceiver);
    }
}
