/*
 * On click, sends Method to Target, passing this button's GameObject as the argument.
 */
using UnityEngine;

public class ButtonWithParameter : MonoBehaviour {
    public GameObject Target;
    public string Method;

    void OnClick()
    {
        Target.SendMessage(Method, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
