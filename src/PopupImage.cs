using UnityEngine;

/// <summary>
/// This script provides a way of PopupManager to show other images without breaking the structure of normal popups
/// </summary>
public class PopupImage : MonoBehaviour
{
	/// <summary>
	/// The image to be shown
	/// </summary>
	public Sprite sprite;
}
