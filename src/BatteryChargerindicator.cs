/*
 * Shows a battery charger's prompt. It shows the connect or disconnect part depending on whether
 * the charger's wire is full. It then shows either the charge group or the take and charging
 * groups, with the charge as a percentage and as a marker position.
 */
using Fusion;
using Fusion.Addons.DynamicCulling;
using NWH.DWP2;
using System;
using UnityEngine;
using UnityEngine.UI;

public class BatteryChargerindicator : InteractionIndicator
{
    public GameObject ChargeGroup;
    public GameObject TakeGroup;
    public GameObject ChargingGroup;
    public Text PowerTxt;
    public Transform Indicator;

    public GameObject ConnectionPart;
    public GameObject DisConnectionPart;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var Charge = interaction.root.GetComponent<BatteryCharger>();

        if (Charge.Object && Charge.Object.IsValid)
        {
            // The connect part shows while the wire still has room, and the disconnect part shows
            // once it is full.
            ConnectionPart.SetActive(!Charge.M_WireComponent.Full());
            DisConnectionPart.SetActive(Charge.M_WireComponent.Full());

            if (!Charge.IsReady)
            {
                ChargeGroup.SetActive(true);
                TakeGroup.SetActive(false);
                ChargingGroup.SetActive(false);
            }
            else
            {
                ChargeGroup.SetActive(false);
                TakeGroup.SetActive(true);
                ChargingGroup.SetActive(true);

                float Num = 100f;
                // For example, 25 of 100 gives "25.0%".
                PowerTxt.text = (Charge.AmountOfElectricity * Num / Charge.MaxAmountOfElectricity).ToString("f1") + "%";

                // The marker's x runs from -213 when empty to -13 when full, 200 units of travel.
                Indicator.localPosition = new Vector3((-258f + 45f) + (200f * (Charge.AmountOfElectricity / Charge.MaxAmountOfElectricity)), Indicator.localPosition.y, Indicator.localPosition.z);
            }
        }
    }
}
