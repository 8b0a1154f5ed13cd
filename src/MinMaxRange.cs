/*
 * Declares an attribute that holds minimum and maximum limits for inspector fields. It also
 * declares a serializable pair of floats, whose GetRandomValue picks a value between the start and
 * the end.
 */
using UnityEngine;                                                                                          

 public class MinMaxRangeAttribute : PropertyAttribute
 {
	 public float minLimit;
	 public float maxLimit;


	 public MinMaxRangeAttribute (float min, float max)
	 {
	 	minLimit = min;
		maxLimit = max;
	 }
}


[System.Serializable]
public class MinMaxRange
 {
	 public float rangeStart;
	 public float rangeEnd;


	 //////////////////////////////////////
	 // constructor:
	public MinMaxRange ()
	{
	}

	//////////////////////////////////////
	//returns a random float value between set values
	public float GetRandomValue()
	{
		// For floats, Unity's Random.Range includes both bounds.
		return Random.Range(rangeStart, rangeEnd);
	}
}
