/*
 * Serializable data naming an action, its string arguments and a player flag.
 */
using System;
using UnityEngine;

namespace DialogueSystem
{
    [Serializable]
    public class NodeAction
    {
        public bool isPlayerAction;

        public string actionName;

        public string[] actionArgs;
    }
}
