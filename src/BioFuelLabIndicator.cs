/*
 * Fills one prompt for two kinds of target. A BioFuelLab root shows how much ingredient and wood
 * it holds. An OilBarrel root shows its linked lab's fuel. The lab takes priority, and a root with
 * neither keeps only the base refresh.
 */
using Fusion;
using Fusion.Addons.DynamicCulling;
using NWH.DWP2;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public partial class BioFuelLabIndicator : InteractionIndicator
{
    public GameObject AddIngredientGroup;
    public GameObject TakingGroup;
    [SerializeField] LocalizeStringEvent localizedStringEventAddIngredient;
    [SerializeField] LocalizeStringEvent localizedStringEventAddWood;
    [SerializeField] LocalizeStringEvent localizedStringEventTakeFuel;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var BioFuelLab = interaction.root.GetComponent<BioFuelLab>();
        var OilBarrel = interaction.root.GetComponent<OilBarrel>();
        var waterExtractor = interaction.root.GetComponent<WaterExtractor>();

        if (BioFuelLab != null)
        {
            // Returning here means a root that also has an OilBarrel is shown as a lab.
            FreshbBioFuelLab(BioFuelLab);
            return;
        }

        if (OilBarrel != null)
        {
            FreshOilBarrel(OilBarrel);
        }
    }

    void FreshbBioFuelLab(BioFuelLab bioFuelLab)
    {
        // The take group is hidden before the validity check, so an invalid lab never leaves a
        // take prompt showing.
        TakingGroup.SetActive(false);
        if (!bioFuelLab.Object || !bioFuelLab.Object.IsValid)
            return;

        // The add prompt shows only below capacity. At 3 of 5 it shows, and at 5 of 5 it hides.
        AddIngredientGroup.SetActive(bioFuelLab.IngredientAmount < bioFuelLab.IngredientCapacity);
        SetStringVariable(localizedStringEventAddIngredient, "amount", $"{bioFuelLab.IngredientAmount}/{bioFuelLab.IngredientCapacity}");
        SetStringVariable(localizedStringEventAddWood, "amount", $"{bioFuelLab.WoodAmount}/{bioFuelLab.woodCapacity}");
    }

    void FreshOilBarrel(OilBarrel oilBarrel)
    {
        // The barrel never offers adding ingredients. It only reports its linked lab's fuel.
        AddIngredientGroup.SetActive(false);
        var bioFuelLab = oilBarrel.M_BioFuelLab;
        if (!bioFuelLab || !bioFuelLab.Object || !bioFuelLab.Object.IsValid)
        {
            TakingGroup.SetActive(false);
            return;
        }

        // RPC_TakeFuel accepts any amount above zero.
        TakingGroup.SetActive(bioFuelLab.FuelAmount > 0);
        // Fills the "amount" variable, for example "4/10".
        SetStringVariable(localizedStringEventTakeFuel, "amount", $"{bioFuelLab.FuelAmount}/{bioFuelLab.fuelCapacity}");
    }
}
