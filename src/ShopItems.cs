/*
 * Component exposing a public, serializable array of shop items.
 */
using UnityEngine;

public class ShopItems : MonoBehaviour
{
	public ShopItem[] items;
	
}
