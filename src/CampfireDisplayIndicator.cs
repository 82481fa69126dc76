/*
 * Holds serialized references for a campfire display prompt: fuel text, item text, and the take
 * and open groups.
 */
using Fusion;
using Fusion.Addons.DynamicCulling;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public class CampfireDisplayIndicator : InteractionIndicator
{
    [SerializeField] LocalizeStringEvent localizedStringFuel;
    [SerializeField] LocalizeStringEvent ItemTxt;

    [SerializeField] GameObject TakeGroup;
    [SerializeField] GameObject OpenGroup;
}
