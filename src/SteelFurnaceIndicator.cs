/*
 * Steel furnace prompt holding add, add-metal and take groups and coal and ingot texts, without
 * its own refresh.
 */
using UnityEngine;
using UnityEngine.Localization.Components;

public class SteelFurnaceIndicator : InteractionIndicator
{
    public GameObject AddGroup;

    public GameObject AddMetalGroup;

    public GameObject TakeWoodGroup;

    [SerializeField] private LocalizeStringEvent addCoalTxt;
    [SerializeField] private LocalizeStringEvent addIronIngotTxt;
}
