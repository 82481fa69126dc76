/*
 * Updates a siren's prompt. It shows the wire connect or disconnect part depending on whether its
 * wire component is full, and a turn on or turn off label depending on whether it is working.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class SirenIndicator : InteractionIndicator
{
    [SerializeField] private LocalizeStringEvent localizedStringEventDoor;

    public GameObject ConnectionPart;
    public GameObject DisConnectionPart;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var Siren = interaction.root.GetComponent<Siren>();

        // Until the network object is valid, the parts keep whatever state they had before.
        var isValid = Siren.Object && Siren.Object.IsValid;
        if (isValid)
        {
            ConnectionPart.SetActive(!Siren.M_WireComponent.Full());
            DisConnectionPart.SetActive(Siren.M_WireComponent.Full());

            if (Siren.IsWorking)
            {
                // Writes the localized TurnOff text into the string event's 'operation' variable.
                // The cast expects that variable to exist as a StringVariable.
                localizedStringEventDoor.StringReference.TryGetValue("operation", out IVariable operation);
                ((operation as StringVariable)!).Value = Global.code.Player.MyBuildController.TurnOff.GetLocalizedString();
            }
            else
            {
                localizedStringEventDoor.StringReference.TryGetValue("operation", out IVariable operation);
                ((operation as StringVariable)!).Value = Global.code.Player.MyBuildController.TurnOn.GetLocalizedString();
            }
        }
    }
}
