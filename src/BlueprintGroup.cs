/*
 * Serializable container holding a list of Transforms as one group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BlueprintGroup
{
    public List<Transform> blueprints = new List<Transform>();
}
