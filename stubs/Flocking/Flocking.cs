// Stand-in for Unluck Flocking (bird flock asset) with the members the game added (amount, ID, save data): keeps the flock's counts; no flying. Not the real asset.
using System;
using UnityEngine;

[Serializable]
public class FlockControllerData
{
    public int amount;
}

public class FlockController : MonoBehaviour
{
    public int amount = 10;        // birds the flock should hold
    public int _activeChildren;    // birds alive now

    // The save key: the ES3 reference id of this flock's transform.
    public long ID => ES3Internal.ES3ReferenceMgrBase.Current.Get(transform);

    public FlockControllerData GetFlockControllerData() => new FlockControllerData { amount = amount };

    public void LoadFlockController(FlockControllerData data)
    {
        if (data == null) return;
        amount = data.amount;
        if (_activeChildren > amount) _activeChildren = amount;
    }
}

public class FlockChild : MonoBehaviour { }
