/*
 * Shows an air station's prompt. The charge group appears while the station is not ready. Once it
 * is ready, the take and charging groups replace it, with the fill as a percentage and as a
 * horizontal marker position.
 */
using Fusion.Addons.DynamicCulling;
using System;
using UnityEngine;
using UnityEngine.UI;

public class AirFillingStationindicator : InteractionIndicator
{
    public GameObject ChargeGroup;
    public GameObject TakeGroup;
    public GameObject ChargingGroup;
    public Text PowerTxt;
    public Transform Indicator;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var Station = interaction.root.GetComponent<AirFillingStation>();

        if (Station.Object && Station.Object.IsValid)
        {

            if (!Station.isReady)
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
                // For example, 30 of 60 gives "50.0%".
                PowerTxt.text = (Station.AmountOfAir * Num / Station.MaxAmountOfAir).ToString("f1") + "%";

                // Num doubles as an offset here, so the marker's x runs from -158 when empty to 42
                // when full.
                Indicator.localPosition = new Vector3((-258f + Num) + (200 * (Station.AmountOfAir / Station.MaxAmountOfAir)), Indicator.localPosition.y, Indicator.localPosition.z);
            }
        }
    }
}
