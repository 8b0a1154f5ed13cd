using LanvoRix;
using UnityEngine;

/// <summary>
/// Small helpers for the game's screens.
/// </summary>
public static class CIGUtilities
{
	/// <summary>The sprite's size scaled, up or down, to fit area with its aspect ratio kept.</summary>
	public static Rect ScaleSprite(Rect area, Sprite sprite)
	{
		Rect size = sprite.rect;
		float scale = System.Math.Min(area.width / size.width, area.height / size.height);
		return new Rect(area.x, area.y, size.width * scale, size.height * scale);
	}

	/// <summary>rect shrunk, aspect ratio kept, until it fits bounds; a rect that fits is kept as it is.</summary>
	public static Rect KeepRectInsideBoundsWhileKeepingAspectRatio(Rect bounds, Rect rect)
	{
		float scale = System.Math.Min(1f, System.Math.Min(bounds.width / rect.width, bounds.height / rect.height));
		return new Rect(rect.x, rect.y, rect.width * scale, rect.height * scale);
	}

	/// <summary>Whether a count reads as one (the singular form of a text).</summary>
	public static bool IsSingular(float value)
	{
		return Mathf.Approximately(value, 1f);
	}

	public static bool HasCash(Currencies currencies)
	{
		return currencies.ContainsApproximate("Cash");
	}

	public static bool HasGold(Currencies currencies)
	{
		return currencies.ContainsApproximate("Gold");
	}
}
