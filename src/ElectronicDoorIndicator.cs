/*
 * Shows the prompt root only while the target electronic door is closed; if the door has no
 * network object, the root keeps its last visibility.
 */
using UnityEngine;
public class ElectronicDoorIndicator : InteractionIndicator
{
    public GameObject Root;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        ElectronicDoor electronicDoor = interaction.root.GetComponent<ElectronicDoor>();

        if (!electronicDoor.Object)
        {
            return;
        }

        if (electronicDoor.IsOpen)
        {
            Root.SetActive(false);
        }
        else
        {
            Root.SetActive(true);
        }
    }
}
