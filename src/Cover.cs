using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers this object as a cover spot with the world scene on start.
/// </summary>
public class Cover : MonoBehaviour
{
    public List<Transform> coverPoses;

    // Start is called before the first frame update
    public void Start()
    {
        // Nothing is built or registered when no world scene is loaded.
        if (WorldScene.code)
        {
            coverPoses = new List<Transform>();
            // If the object has any Transform children, we will assume that they are all cover locations and add them to the coverPoses list.
            if (transform.childCount > 0)
            {
                foreach (Transform child in transform)
                {
                    coverPoses.Add(child);
                }
            }
            else // else, we will just add the GameObject Transform itself to the list
            {
                coverPoses.Add(transform);
            }

            // The covers list gets this object's transform, not the individual cover poses.
            WorldScene.code.covers.AddItem(transform);
        }
    }
}
