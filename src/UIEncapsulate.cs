using UnityEngine;
using CIG.Extensions;
 
public class UIEncapsulate : UIWidgetContainer
{
	#region Member-Variables
	/// <summary>
/// The sprite that is being stretched.
/// </summary>
 
	public UISprite SpriteToStretch;
 
	/// <summary>
	/// The gameobject being encapsulated.
	/// </summary>
 
	public UICenteredContainer EncapsulatedContainer;
 
	/// <summary>
	/// The padding to apply when stretching.
	/// </summary>
 
	public Vector2 padding;
 
	/// <summary>
	/// The minimum size that the sprite is allowed to attain.
	/// </summary>
 
	public Vector2 MinimumSize = Vector2.zero;
 
	#endregion
 
	#region Member-Functions
 
	[ContextMenu("Execute")]
	public void Reposition() {
		if(SpriteToStretch != null && EncapsulatedContainer != null) {
			ActionInvoker.InvokeNextFrame(this, () => {
				// Padding is added on both sides. A container 320 wide with padding.x 20 gives a
				// sprite 360 wide.
				float width = EncapsulatedContainer.TotalBounds.size.x + (padding.x * 2f);
				float height = EncapsulatedContainer.TotalBounds.size.y + (padding.y * 2f);
 
				// A zero MinimumSize means no minimum. Otherwise both axes are clamped, and an
				// axis left at 0 clamps nothing.
				if (MinimumSize != Vector2.zero) {
					width = Mathf.Max(MinimumSize.x, width);
					height = Mathf.Max(MinimumSize.y, height);
				}
 
				SpriteToStretch.width = Mathf.RoundToInt(width);
				SpriteToStretch.height = Mathf.RoundToInt(height);
			});
		}
	}
	#endregion
}
