/*
 * Base popup view that stacks open popups by raising each panel's depth by 100 per PopupCount, and
 * restores the depth on close. It plays its tweens forward to animate in and backward to animate
 * out. Close, back and overlay clicks all end in ClosePopup on the PopupBaseState.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class PopupBaseView : GUIView
{
    /// <summary>
    /// Shared by all popups and read by CalculateNextPopupDepth. It is not changed in this class.
    /// </summary>
    public static int PopupCount = 0;

    public UITweener[] Tweens;

    /// <summary>
    /// Latest end time across all tweens; a tween with delay 0.2 and duration 0.5 gives 0.7.
    /// </summary>
    public float LongestTween { get; private set; }

    protected PopupBaseState PopupState { get { return State as PopupBaseState; } }

    protected UIPanel popupPanel;
    /// <summary>
    /// -1 means no original depth is saved.
    /// </summary>
    private int originalDepth = -1;

    public override void Init()
    {
        base.Init();

        popupPanel = GetComponent<UIPanel>();

        LongestTween = 0f;
        for (int i = 0; i < Tweens.Length; ++i)
        {
            // Tweens are disabled at init so none runs before AnimateIn or AnimateOut.
            Tweens[i].enabled = false;
            LongestTween = Mathf.Max(Tweens[i].delay + Tweens[i].duration, LongestTween);
        }
    }

    public override void Open()
    {
        // Keep track of our original base depth
        if (originalDepth < 0)
        {
            originalDepth = popupPanel.depth;
        }

        // Modify our depth based on base depth and number of open popups
        popupPanel.depth = CalculateNextPopupDepth(originalDepth);

        base.Open();
    }

    public override void Close()
    {
        // Reset our depth when needed
        if (originalDepth >= 0)
        {
            // Restoring the depth and resetting the marker lets the next Open save the depth
            // again.
            popupPanel.depth = originalDepth;
            originalDepth = -1;
        }

        base.Close();
    }

    public virtual void OnBlackOverlayClicked()
    {
        // By default an overlay click acts as a close, and subclasses may override this.
        OnCloseClicked();
    }

    public virtual void OnCloseClicked()
    {
        PopupState.ClosePopup();
    }

    public virtual void OnBackClicked()
    {
        PopupState.ClosePopup();
    }

    public void AnimateIn()
    {
        for (int i = 0; i < Tweens.Length; ++i)
        {
            Tweens[i].Play(true);
        }
    }

    public void AnimateOut()
    {
        for (int i = 0; i < Tweens.Length; ++i)
        {
            Tweens[i].Play(false);
        }
    }
	
	public static int CalculateNextPopupDepth(int baseDepth)
	{
		// With baseDepth 10 and PopupCount 2 this gives 210.
		return baseDepth + PopupCount *  100;
	}
}
