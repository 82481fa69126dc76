/*
 * Scene component whose only hook, Start, runs no code.
 */
using UnityEngine;

public class OceanWaveZone : MonoBehaviour
{
    void Start()
    {

    }
}
