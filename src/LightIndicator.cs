/*
 * Updates an electric lamp prompt once its network object exists and is valid. The connect and
 * disconnect parts follow whether the wire component is full, the normal part hides for ceiling
 * lamps, and the operation text gets the localized turn-off or turn-on verb. A lamp with an
 * M_Precondition hides all three parts, overriding the earlier toggles.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public class LightIndicator : InteractionIndicator
{
    public LocalizeStringEvent LightOperationTxt;

    public Image process;
    
    public GameObject Nomal;

    public GameObject ConnectionPart;
    public GameObject DisConnectionPart;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        ElectricLamp electricLamp = interaction.root.GetComponent<ElectricLamp>();

        if (!electricLamp.Object)
        {
            return;
        }

        if (!electricLamp.Object.IsValid)
        {
            return;
        }


        // Before the precondition check, exactly one of these two parts is active: connect while
        // the wire is not full, disconnect once it is.
        ConnectionPart.SetActive(!electricLamp.M_WireComponent.Full());
        DisConnectionPart.SetActive(electricLamp.M_WireComponent.Full());

        Nomal.SetActive(!electricLamp.IsCeilingLamp);

        if (electricLamp.isSwitchOn)
        {
            LightOperationTxt.StringReference.TryGetValue("operation", out var localizedStringFromLanternOn);
            (localizedStringFromLanternOn as StringVariable).Value = Global.code.Player.MyBuildController.TurnOff.GetLocalizedString();
        }
        else
        {
            LightOperationTxt.StringReference.TryGetValue("operation", out var localizedStringFromLanternOff);
            var localizedStringFromLanternOffStringValue = localizedStringFromLanternOff as StringVariable;
            // The turn-on text is written only when the build controller exists; otherwise the
            // variable keeps its value.
            if (Global.code.Player.MyBuildController)
            {
                localizedStringFromLanternOffStringValue.Value = Global.code.Player.MyBuildController.TurnOn.GetLocalizedString();
            }
        }

        if (electricLamp.M_Precondition)
        {
             Nomal.SetActive(false);
             ConnectionPart.SetActive(false);
             DisConnectionPart.SetActive(false);
        }

    }
}
