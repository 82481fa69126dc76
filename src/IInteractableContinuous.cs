/*
 * Contract for objects used over time, holding the interaction timer, the progress display and the
 * networked player who holds the interaction.
 */
using Fusion;

public interface IInteractableContinuous
{
    void OnStartInteraction()
    {
    }

    void Interact(float interactingTimer);

    void OnEndInteraction(float interactingTimer)
    {
    }

    bool OnStartInteractionTriggered { get; set; }

    PlayerRef? CurrentInteractingPlayerConnectionID { get; set; }

    public bool CanBeInteracted
    {
        get
        {
            // When a player holds the interaction, only the local Fusion runner's matching player
            // may interact. With no holder, anyone can.
            if (CurrentInteractingPlayerConnectionID.HasValue)
            {
                return CurrentInteractingPlayerConnectionID == Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer;
            }

            return true;
        }
    }

    float RemainingInteractionTime { get; }

    bool ShowInteractionProgress { get; }

    string InteractionProgressText { get; }
}
