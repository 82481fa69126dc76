/*
 * Holds references to a generator prompt's operation and fuel texts, power text and indicator
 * transform, and keeps the base refresh unchanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public class GeneratorIndicator : InteractionIndicator
{
    [SerializeField]
    private LocalizeStringEvent GeneratorOperationTxt;

    [SerializeField]
    private LocalizeStringEvent localizedStringFuel;

    //当前所需的电
    public Text PowerTxt;

    //发电机可持续发电时间
    public Transform Indicator;
}
