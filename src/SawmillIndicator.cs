/*
 * Sawmill prompt holding add-wood, take-wood and wire connect/disconnect elements, with no refresh
 * logic of its own.
 */
using UnityEngine;
using UnityEngine.Localization.Components;

public class SawmillIndicator : InteractionIndicator
{
    public GameObject AddWoodGroup;
    [SerializeField] private LocalizeStringEvent addWoodTxt;
    public GameObject TakeWoodGroup;
    public GameObject ConnectionPart;
    public GameObject DisConnectionPart;
}
