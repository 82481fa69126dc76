/*
 * Holds the bed prompt's references: a cooling group with a time image, a sleep group and the
 * bed's localized text.
 */
using Fusion;
using Fusion.Addons.DynamicCulling;
using NWH.DWP2;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class BedIndicator : InteractionIndicator
{
    public GameObject CoolingGroup;
    public Image TimeImage;

    public GameObject SleepGroup;

    public LocalizeStringEvent BedText;
}
