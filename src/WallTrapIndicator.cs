/*
 * Shows the trap's prompt only while the trap is not ready, once its network object exists.
 */
using UnityEngine;

public class WallTrapIndicator : InteractionIndicator
{
    public GameObject Root;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var trap = interaction.root.GetComponent<WallTrapState>();
        if (!trap.Object)
        {
            return;
        }

        Root.SetActive(!trap.IsReady);
    }
}
