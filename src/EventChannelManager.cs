/*
 * Holds the four event-channel assets assigned in the inspector and exposes each one through a
 * read-only property, giving other code one place to reach them. It raises nothing and subscribes
 * to nothing itself.
 */
using UnityEngine;

public sealed class EventChannelManager : MonoBehaviour
{
    [SerializeField] private BuildingEventChannel buildingEventChannel;
    [SerializeField] private CraftItemEventChannel craftItemEventChannel;
    [SerializeField] private ObtainItemEventChannel obtainItemEventChannel;
    [SerializeField] private ObtainQuestItemEventChannel obtainQuestItemEventChannel;

    public BuildingEventChannel BuildingEventChannel => buildingEventChannel;
    public CraftItemEventChannel CraftItemEventChannel => craftItemEventChannel;
    public ObtainItemEventChannel ObtainItemEventChannel => obtainItemEventChannel;
    public ObtainQuestItemEventChannel ObtainQuestItemEventChannel => obtainQuestItemEventChannel;
}
