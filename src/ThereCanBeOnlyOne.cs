/*
 * On Awake, creates the assigned prefab only if no active object already has its name. The clone
 * is renamed to drop Unity's "(Clone)" suffix so that later checks find it.
 */
using UnityEngine;

public class ThereCanBeOnlyOne : MonoBehaviour
{
	public GameObject Prefab;
	
    void Awake()
    {
		if ( Prefab )
		{
			if(!GameObject.Find(Prefab.name))
			{
				GameObject instance = Instantiate(Prefab);
				instance.name = Prefab.name;
			}
		}
		else
		{
			Debug.LogError("Error prefab not set so There Can't Be Only One", this);
		}
    }
    
	void Start () 
	{
	
	}
}
