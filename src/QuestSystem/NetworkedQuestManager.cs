/*
 * Fusion network behaviour that holds a replicated array with room for 64 NetworkedQuest entries.
 */
using Fusion;
using UnityEngine;

namespace QuestSystem
{
    public sealed class NetworkedQuestManager : NetworkBehaviour
    {
        [Networked, Capacity(64)] private NetworkArray<NetworkedQuest> InProgressQuests { get; }

        private Quest GetQuestByID(string id)
        {
            return null;
        }
    }
}
