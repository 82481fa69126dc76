/*
 * Networked IsOK flag that ConditionalDoor checks before letting its door open.
 */
using UnityEngine;
using Fusion;

public class QuestProgressCondition : NetworkBehaviour
{
    [Networked]
    public bool IsOK { get; set; }
}
