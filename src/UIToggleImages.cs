/*
 * Swaps an NGUI sprite between two named images and shows or hides it along with this component's
 * enabled state.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Toggle Images")]
public class UIToggleImages : MonoBehaviour {
    public UISprite target;

    public string normalSprite;

    public string toggledSprite;

    void Start () {
        target.enabled = enabled;
    }

    public void Toggle(bool isToggled){
        target.spriteName = isToggled ? toggledSprite : normalSprite;
    }

    void OnEnable () {
        target.enabled = true;
    }

    void OnDisable () {
        if (target != null) target.enabled = false;
    }
}
