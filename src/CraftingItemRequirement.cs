/*
 * Serializable pairing of a required item's Transform with the amount needed.
 */
using UnityEngine;

[System.Serializable]
public class CraftingItemRequirement
{
    public Transform item;
    public int amount;
}
