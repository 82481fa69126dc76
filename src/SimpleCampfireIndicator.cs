/*
 * Campfire prompt holding a fuel text reference; refresh comes from the base indicator.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class SimpleCampfireIndicator : InteractionIndicator
{
    [SerializeField] private LocalizeStringEvent localizedStringFuel;
}
