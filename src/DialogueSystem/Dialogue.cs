using System.Collections.Generic;
using UnityEngine;

namespace DialogueSystem
{
    /// <summary>
    /// A conversation: its nodes, starting from the DialogueNodeStart. Nodes name their children
    /// by node (asset) name.
    /// </summary>
    [CreateAssetMenu(fileName = "Dialogue", menuName = "ScriptableObject/DialogueSystem/Dialogue", order = 0)]
    public sealed class Dialogue : ScriptableObject
    {
        [SerializeField] private List<DialogueNode> nodes = new List<DialogueNode>();

        public DialogueNode RootNode => nodes.Find(node => node is DialogueNodeStart);

        public DialogueNode GetNode(string nodeID)
        {
            return nodes.Find(node => node && node.name == nodeID);
        }
    }
}
