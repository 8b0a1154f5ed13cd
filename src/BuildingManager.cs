using UnityEngine;
using IXBERO.Core;

/// <summary>
/// Holds the building and road prefabs the player can place, found by name.
/// </summary>
public class BuildingManager : SingletonMonobehaviour<BuildingManager>
{
    public GameObject[] buildings = new GameObject[0];
    /// <summary>
    /// Played when the player takes a building from the shop.
    /// </summary>
    public AudioClip takeItemSound;

    /// <summary>
    /// The prefab with that name, or null.
    /// </summary>
    public GameObject GetBuilding(string name)
    {
        foreach (GameObject building in buildings)
        {
            if (building.name == name)
            {
                return building;
            }
        }
        Debug.LogWarning("No building named " + name);
        return null;
    }

    public GameObject GetBuilding(string name, bool playFxTakeItem)
    {
        if (playFxTakeItem && CIGAudioManager.InstanceIfAvailable != null)
        {
            CIGAudioManager.Instance.PlayClip(takeItemSound);
        }
        return GetBuilding(name);
    }
}
