/*
 * Shows the prompt root only while the target explosive door has no dynamite; if the door has no
 * network object, the root keeps its last visibility.
 */
using UnityEngine;
public class ExplosiveDoorIndicator : InteractionIndicator
{
    public GameObject Root;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        ExplosiveDoor explosiveDoor = interaction.root.GetComponent<ExplosiveDoor>();

        if (!explosiveDoor.Object)
        {
            return;
        }

        if (explosiveDoor.HasDynamite)
        {
            Root.SetActive(false);
        }
        else
        {
            Root.SetActive(true);
        }

    }
}
