/*
 * Abstract asset for one node of a dialogue graph. It holds the node's editor rectangle (200 by
 * 100 at the origin by default), its children as string IDs and an optional condition. AddChild
 * and RemoveChild do nothing here unless a subclass overrides them.
 */
using System.Collections.Generic;
using Condition;
using UnityEngine;

namespace DialogueSystem
{
    public abstract class DialogueNode : ScriptableObject
    {
        [SerializeField] 
        [Tooltip("Rect in Dialogue Editor")]
        protected Rect rect = new Rect(0f, 0f, 200f, 100f);
        public Rect Rect => rect;
        
        [SerializeField] protected List<string> children = new List<string>();
        public List<string> Children => children;
        
        [SerializeField] private Condition.Condition condition;
        public Condition.Condition Condition => condition;
        
        public virtual void AddChild(string childID) { }

        public virtual void RemoveChild(string childID) { }
        
        public void SetPosition(Vector2 newPosition) {}
    }
}
