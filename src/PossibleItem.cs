/*
 * Serializable loot rows: a drop with a count range and chance, and a weighted item.
 */
using System;
using UnityEngine;


[Serializable]
public class PossibleItem
{
    public Transform item;

    public int minCount;
    public int maxCount;

    public float probability = 1;
}

[Serializable]
public class PossibleItemsWithWeight
{
    public Item item;

    public int weight = 1;
}
