/*
 * Starting one second after spawn and repeating every second, walks all scene characters, skipping
 * destroyed ones, and measures each one's distance from the grenade.
 */
using UnityEngine;

public class SmokeGrenade : MonoBehaviour
{
    void Start()
    {
        InvokeRepeating("CS", 1, 1);
    }

    void CS()
    {
        foreach (Transform col in WorldScene.code.allCharacters.items)
        {
            if (col == null)
            {
                continue;
            }
            float distance = Vector3.Distance(transform.position, col.position);
        }
    }
}
