using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
/// <summary>
/// Declares a localized fish trap string but never overrides Refresh.
/// </summary>
public class FishNetIndicator : InteractionIndicator
{
    [SerializeField]
    private LocalizeStringEvent localizedStringFishTrap;
}
