/*
 * Floating feedback made of a sprite and a label: Show sets both, fades each child TweenAlpha over
 * the given time, and moves the object 100 units straight up from a start position before
 * destroying it.
 */
using UnityEngine;
using System.Collections;

public class Pling : MonoBehaviour
{
    public UISprite Sprite;
    public UILabel Value;

    public AudioClip PlingSound;

    GameObject localGo;
    Transform localT;

    void Awake()
    {
        localGo = gameObject;
        localT = transform;
    }

    void Update()
    {

    }

    public void Show(string spriteName, string value, Vector3 position, float time)
    {
        Sprite.spriteName = spriteName;
        Sprite.MakePixelPerfect();
        Value.text = value;
        foreach (TweenAlpha ta in GetComponentsInChildren<TweenAlpha>())
        {
            ta.duration = time;
            ta.PlayForward();
        }

        StartCoroutine(doShow(position, time));
    }

    IEnumerator doShow(Vector3 start, float time)
    {
        // With start (0,0,0) and a time of 2, the object sits at (0,50,0) after 1 second.
        Vector3 end = start + Vector3.up * 100;

        float current = 0;

        while (current < time)
        {
            current += Time.deltaTime;

            // Lerp clamps its fraction, so overshooting on the last frame still ends exactly at
            // the end point.
            localT.position = Vector3.Lerp(start, end, current / time);

            yield return null;
        }

        Hide();
    }

    void Hide()
    {
        Destroy(localGo);
    }
}
