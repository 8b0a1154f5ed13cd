/*
 * Tweens a SpriteRenderer's alpha from `from` to `to` as the tweener's factor advances, and can
 * destroy the whole game object when the tween finishes.
 */
using UnityEngine;

/// <summary>
/// Tween the sprite's alpha.
/// </summary>

public class SpriteTweenAlpha : UITweener
{
	public SpriteRenderer	sprite;
	[Range(0.0f, 1.0f)]
	public float			from;
	[Range(0.0f, 1.0f)]
	public float			to;
	public bool				destroyOnFinish;
	
	protected override void OnUpdate (float factor, bool isFinished)
	{
		// Color is a struct, so it is copied, changed and written back.
		Color	col = sprite.color;
		col.a = Mathf.Lerp (from, to, factor);
		sprite.color = col;

		if( isFinished && destroyOnFinish )
		{
			Destroy(gameObject);
		}
	}
}
