/*
 * On Start, checks the settings, then clones this sprite object into a grid of copies spaced by
 * fixed 580-unit steps and makes them children of the original. Each clone has scripts removed so
 * it does not tile again when it starts. Cells where j < i/2 are skipped, and each column moves
 * down by 279 per step in i, which gives a sheared layout.
 */
namespace LanvoRix
{
  using System;
  using System.Collections;
  using UnityEngine;

  /// <summary>
  /// A script to tile a game object.
  /// Add to a game object with a SpriteRenderer, select number of tiles.
  /// </summary>
  public class WaterTiler : MonoBehaviour
  {
    public bool reverseX; // Lol your camera moves to the left?
    public bool reverseY; // lol your camera is upside down!?

    public int tilesX = 1;
    public int tilesY = 1;

    public bool doNotCopyScripts = true;
		
		private void Start () 
		{
			if (this.tilesX < 1 || this.tilesY < 1) 
			{
				throw new ArgumentException("Number of tiles must be at least 1", this.tilesX < 1 ? "tilesX" : "tilesY");
      }

      SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();

      if (spriteRenderer == null) 
			{
        throw new InvalidOperationException("Can't tile this game object because it has no SpriteRenderer.");
      }

      Sprite sprite = spriteRenderer.sprite;
      if (sprite == null) 
			{
        throw new InvalidOperationException("Can't tile this game object because its SpriteRenderer has no sprite.");
      }

      GameObject go = gameObject;

      string name = go.name;

      // Each clone is expected to keep its components in the same order, so this index finds the
      // tiler's copy on the clone.
      int myPosInComponents = Array.IndexOf(this.GetComponents<Component>(), this);

      ArrayList gameObjects = new ArrayList();

      Vector3 position = go.transform.position;

      // The step is fixed and does not depend on the sprite's size; the reverse flags only flip
      // its direction.
      float width = 580f;
      if (this.reverseX) 
			{
        width = -width;
      }
			float height = 580f;
      if (this.reverseY) 
			{
        height = -height;
      }
			
			for (int j = 0; j < this.tilesY; j++) 
			{
				for (int i = 0; i < this.tilesX; i++) 
				{
          if (i == 0 && j == 0) 
					{
            continue;
          }

					// Uses integer division: for i=4, rows j=0 and j=1 are skipped.
					if (j < i/2) 
					{
            continue;
          }
					
          // For i=2, j=1 the clone goes to x+1160, y+580-558.
          GameObject subTile = (GameObject)Instantiate(go, new Vector3(position.x + (i * width), position.y + (j * height) - (279*i), position.z), Quaternion.identity);

          if (doNotCopyScripts) 
					{
            var subScripts = subTile.GetComponents<MonoBehaviour>();
            for (int k = 0; k < subScripts.Length; k++) 
						{
              // Removes every MonoBehaviour on the clone, this tiler's copy included.
              Destroy(subScripts[k]);
            }
          } 
					else 
					{
            // Removes only the tiler's copy, so other scripts stay on the clone.
            Destroy(subTile.GetComponents<Component>()[myPosInComponents]);
          }

					subTile.name = name + " (" + i + ", " + j + ")";
					gameObjects.Add(subTile);
				}
			}

			// Parenting happens after every clone exists, because Instantiate copies children and
			// earlier tiles would otherwise be cloned into later ones.
			foreach (GameObject g in gameObjects)
			{
				g.transform.parent = go.transform;
			}
		}
	}
}
