/*
 * On Start, registers its transform in the world scene's patrolPoints list.
 */
using UnityEngine;

public class PatrolPoint : MonoBehaviour
{
    void Start()
    {
        WorldScene.code.patrolPoints.AddItem(transform);
    }
}
