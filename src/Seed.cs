/*
 * Holds a seed's crop transform, model scale and possible items.
 */
using System.Collections.Generic;

using UnityEngine;

public class Seed : MonoBehaviour {
    public Transform crop;
    public float modelScale = 1f;
    public List<PossibleItem> PossibleItems = new List<PossibleItem>();
}
