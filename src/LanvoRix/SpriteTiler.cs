/*
 * At Start, tiles the sprite into a tilesX by tilesY grid by cloning the whole game object. Each
 * clone is offset by the sprite's world bounds size, has scripts stripped and is parented under
 * the original. The original fills cell (0, 0), and the reverse flags make the grid extend toward
 * negative x or y.
 */
using UnityEngine;
using System;
using System.Collections;

namespace LanvoRix {
// SpriteTiler fills in a sprite with a number of copies of itself

public class SpriteTiler: MonoBehaviour {
	
	public bool reverseX = false;
	public bool reverseY = false;
	
	public int tilesX = 1;
	public int tilesY = 1;
	
	public bool doNotCopyScripts = true;
	
	// =====
	// Setup
	// =====

	void Start () {
		if (tilesX < 1 || tilesY < 1)
			throw new ArgumentException("Number of tiles must be at least 1", (tilesX < 1) ? "tilesX" : "tilesY");

		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if (sr == null)
			throw new InvalidOperationException("Can't tile this game object because it has no SpriteRenderer.");

		Sprite s = sr.sprite;
		if (s == null)
			throw new InvalidOperationException("Can't tile this game object because its SpriteRenderer has no sprite.");
		
		GameObject g = gameObject;
		string name = g.name;

		Component[] cs = GetComponents<Component>();
		// This tiler's position among the components, used to find and destroy its copy on each
		// clone when other scripts are kept.
		int index = Array.IndexOf(cs, this);

		ArrayList tiles = new ArrayList();
		
		Vector3 pos = g.transform.position;
		float width = s.bounds.size.x;
		if (reverseX)
			width = -width;
		float height = s.bounds.size.y;
		if (reverseY)
			height = -height;
		
		for (int iy = 0; iy < tilesY; iy++) {
			for (int ix = 0; ix < tilesX; ix++) {
				if (iy == 0 && ix == 0)
					continue;
				GameObject h = (GameObject) GameObject.Instantiate(g, new Vector3(pos.x + ix*width, pos.y + iy*height, pos.z), Quaternion.identity);				
				if (doNotCopyScripts) {
					MonoBehaviour[] ms = h.GetComponents<MonoBehaviour>();
					foreach (MonoBehaviour m in ms)
						GameObject.Destroy(m);
				} else {				
					Component[] xs = h.GetComponents<Component>();
					GameObject.Destroy(xs[index]);
				}
				// A clone in the third column and second row is named like the original plus " (2,
				// 1)".
				h.name = name + " (" + ix + ", " + iy + ")";
				tiles.Add(h);
			}
		}
		
		// Parenting waits until every clone exists, so no later clone is copied from an original
		// that already carries earlier clones as children.
		foreach (GameObject h in tiles)
			h.transform.parent = g.transform;
	}
	
}

}
