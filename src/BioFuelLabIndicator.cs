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

        // A lab takes priority over a barrel on the same root; waterExtractor is fetched but does
        // not change the prompt here.
        if (BioFuelLab != null)
        {
            FreshbBioFuelLab(BioFuelLab);
            return;
        }

        if (OilBarrel != null)
        {
            FreshOilBarrel(OilBarrel);
        }
    }
}
