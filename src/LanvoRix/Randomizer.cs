/*
 * Sets the object's local position and scale to random values within configured bounds, at Start
 * and whenever Randomize is called. MinimizeX instead pins x to its lower bound. An axis changes
 * only when its flag is set; otherwise its current value is kept.
 */
using UnityEngine;

namespace LanvoRix {
// Randomizer randomly nudges a game object when it starts up and when asked

public class Randomizer: MonoBehaviour {
	
	public Vector3 minPosition = Vector3.zero;
	public Vector3 maxPosition = Vector3.zero;
	public bool randomizeX = true;
	public bool randomizeY = true;
	public bool randomizeZ = true;
	
	public Vector3 minScale = Vector3.one;
	public Vector3 maxScale = Vector3.one;
	public bool randomizeScaleX = true;
	public bool randomizeScaleY = true;
	public bool randomizeScaleZ = true;
	public bool maintainAspect = true;

// Use this for initialization
void Start () {
	Randomize();
}

public void Randomize () {
	// position

	Vector3 position = transform.localPosition;
	// Each axis interpolates linearly: with min 2, max 4 and Random.value 0.25, the result is 2 +
	// 2 * 0.25 = 2.5. Equal min and max give a fixed value.
	if (randomizeX)
		position.x = minPosition.x + (maxPosition.x - minPosition.x) * Random.value;
	if (randomizeY)
		position.y = minPosition.y + (maxPosition.y - minPosition.y) * Random.value;
	if (randomizeZ)
		position.z = minPosition.z + (maxPosition.z - minPosition.z) * Random.value;
	transform.localPosition = position;

	// scale
	
	Vector3 scale = transform.localScale;
	// With maintainAspect on, the first randomized scale axis in X, Y, Z order draws one value,
	// and later randomized axes reuse it so they stay equal.
	float masterAspect = 0;
	if (randomizeScaleX)
		if (maintainAspect) {
			masterAspect = minScale.x + (maxScale.x - minScale.x) * Random.value;
			scale.x = masterAspect;
		} else {
			scale.x = minScale.x + (maxScale.x - minScale.x) * Random.value;
		}
	if (randomizeScaleY)
		if (maintainAspect) {
			if (!randomizeScaleX)
				masterAspect = minScale.y + (maxScale.y - minScale.y) * Random.value;
			scale.y = masterAspect;
		} else {
			scale.y = minScale.y + (maxScale.y - minScale.y) * Random.value;
		}
	if (randomizeScaleZ)
		if (maintainAspect) {
			if (!randomizeScaleX && !randomizeScaleY)
				masterAspect = minScale.z + (maxScale.z - minScale.z) * Random.value;
			scale.z = masterAspect;
		} else {
			scale.z = minScale.z + (maxScale.z - minScale.z) * Random.value;
		}

	transform.localScale = scale;
}

// MinimizeX sets the object to its left-most x position
public void MinimizeX () {
	// Leaves x alone when x randomization is off, as Randomize does.
	if (randomizeX) {
		Vector3 position = transform.localPosition;
		position.x = minPosition.x;
		transform.localPosition = position;
	}
}

}

}
