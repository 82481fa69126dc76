/*
 * A sealed DialogueNode subtype that adds no members of its own.
 */
namespace DialogueSystem
{
    public sealed class DialogueNodeStart : DialogueNode
    {
    }
}
