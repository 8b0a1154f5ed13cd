/*
 * Shows a balloon sprite attached to a target for the span of a vehicle's mission, then pops it
 * out and destroys it; a tap before then hands the mission to its own tap handler and hides the
 * balloon. Awake caches the components and subscribes the tap handler, so Show must only be called
 * after Awake.
 */
using UnityEngine;
using System.Collections;
using LanvoRix;

public class Icon : MonoBehaviour {

    public SpriteRenderer SpriteRenderer;
    public Clickable ClickHandler;
    
    GameObject localGO;
    Transform localTransform;
    Animation localAnim;

    /// <summary>
    /// Set by Show and passed back to the mission when the balloon is tapped.
    /// </summary>
    CIGFeedbackManager.VehicleWithMission vehicleWithMission;

	protected virtual void Awake () {
        localGO = gameObject;
        localTransform = transform;
        ClickHandler.OnClickEvent += new Clickable.ClickAction(OnIconClicked);
        localAnim = GetComponentInChildren<Animation>();
	}

	protected virtual void Update () {
	    
	}

    public virtual void Show(Sprite sprite, Transform followTarget, float duration, CIGFeedbackManager.VehicleWithMission mission)
    {
        localTransform.parent = followTarget;
        // Moves the balloon to the target's origin, offset -10 on z.
        localTransform.localPosition = new Vector3(0, 0, -10);
        SpriteRenderer.sprite = sprite;

        vehicleWithMission = mission;

        localAnim.Play("BalloonPopIn");

        // The display time is mission end minus start: a start of 10 and an end of 14 give 4
        // seconds.
        StartCoroutine(showRoutine(mission.EndTime-mission.StartTime));
    }

    public virtual void OnIconClicked(GameObject go)
    {
        ClickHandler.OnClickEvent -= OnIconClicked;
        vehicleWithMission.Mission.OnIconClicked(vehicleWithMission);
        Hide();
    }

    protected virtual IEnumerator showRoutine(float duration)
    {
        float time = 0;

        // A duration of zero or less skips the loop and hides at once.
        while(time < duration)
        {
            time += Time.deltaTime;
            // Progress runs from near 0 up to 1 and may pass it slightly on the last frame:
            // duration 4 and time 4.01 give 1.0025.
            WhileShowing(time / duration);
            
            yield return null;
        }
        
        Hide();
    }

    protected virtual void WhileShowing(float progress)
    {

    }

    protected virtual void Hide(){
        // No taps while popping out, whether the balloon was tapped or its time ran out.
        ClickHandler.OnClickEvent -= OnIconClicked;
        localAnim.Play("BalloonPopOut");
        // Waits for the pop-out clip's own length so the animation can finish before the object
        // goes.
        StartCoroutine(DestroyAfter(localAnim["BalloonPopOut"].length));
    }
    
    IEnumerator DestroyAfter(float seconds){
        yield return new WaitForSeconds(seconds);
        Destroy(localGO);
    }
}
