/*
 * Tank prompt holding full and add-fuel objects and a localized text.
 */
using UnityEngine;
using UnityEngine.Localization.Components;

public class TankIndicator : InteractionIndicator
{
    public GameObject FullObject;

    public GameObject AddFuelObject;

    public LocalizeStringEvent localizeStringEvent;
}
