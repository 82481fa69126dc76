/*
 * One indicator serves three water objects. Refresh looks on the interaction root for a distiller,
 * then a bucket, then an extractor, and updates prompts for the first it finds. Each branch sets
 * the visibility of the add-sea-water, add-wood and taking groups. Then, if the related
 * distiller's network object is valid, it writes current/max amounts into the localized texts.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public partial class WaterDistrillerIndicator : InteractionIndicator
{
    public GameObject AddSeaWaterGroup;

    public GameObject AddSeaWaterObject;

    public GameObject AddWoodObject;

    public GameObject TakingGroup;

    [SerializeField] private LocalizeStringEvent localizedStringEventAddWood;
    [SerializeField] private LocalizeStringEvent localizedStringEventAddSeaWater;
    [SerializeField] private LocalizeStringEvent localizedStringEventTakeWater;
    [SerializeField] private LocalizeStringEvent localizedStringEventDrink;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var distriller = interaction.root.GetComponent<WaterDistriller>();
        var bucket = interaction.root.GetComponent<WaterBucket>();
        var extractor = interaction.root.GetComponent<WaterExtractor>();
        // If the root carries more than one of these, the distiller wins, then the bucket. With
        // none, the indicator is left unchanged.
        if (distriller != null)
        {
            FreshWaterDistriller(distriller);
        }
        else if (bucket != null)
        {
            FreshWaterBucket(bucket);
        }
        else if (extractor != null)
        {
            FreshWaterExtractor(extractor);
        }
    }

    void FreshWaterDistriller(WaterDistriller distriller)
    {
        TakingGroup.SetActive(false);
        // An advanced distiller is filled by its extractor, so only a basic one takes sea water by hand.
        AddSeaWaterGroup.SetActive(!distriller.IsAdvanced);
        AddSeaWaterObject.SetActive(!distriller.IsAdvanced);
        AddWoodObject.SetActive(true);

        // Visibility is set before this check, so the prompts appear before the network state is
        // ready; only the amounts wait for it.
        if (!distriller.Object || !distriller.Object.IsValid)
            return;

        SetStringVariable(localizedStringEventAddSeaWater, "amount", $"{distriller.SeawaterAmount}/{distriller.MaxSeaWater}");
        SetStringVariable(localizedStringEventAddWood, "amount", $"{distriller.Fuel}/{distriller.MaxFuel}");
    }

    void FreshWaterBucket(WaterBucket bucket)
    {
        AddSeaWaterGroup.SetActive(false);
        AddWoodObject.SetActive(false);

        // A bucket reads water from its linked distiller but shows its own MaxFreshWater as the
        // maximum. For example, 3 water with a bucket max of 5 shows 3/5 on both the take and
        // drink texts.
        var distriller = bucket.M_WaterDistriller;
        if (!distriller || !distriller.Object || !distriller.Object.IsValid)
        {
            TakingGroup.SetActive(false);
            return;
        }

        TakingGroup.SetActive(distriller.WaterAmount > 0);
        var amount = $"{distriller.WaterAmount}/{bucket.MaxFreshWater}";
        SetStringVariable(localizedStringEventTakeWater, "amount", amount);
        SetStringVariable(localizedStringEventDrink, "amount", amount);
    }

    void FreshWaterExtractor(WaterExtractor extractor)
    {
        TakingGroup.SetActive(false);
        AddWoodObject.SetActive(false);
        AddSeaWaterGroup.SetActive(true);
        AddSeaWaterObject.SetActive(true);

        // An extractor shows the sea-water level of its linked distiller. Without a valid
        // distiller, the amount text keeps its old value.
        var distriller = extractor.M_WaterDistriller;
        if (!distriller || !distriller.Object || !distriller.Object.IsValid)
            return;

        SetStringVariable(localizedStringEventAddSeaWater, "amount", $"{distriller.SeawaterAmount}/{distriller.MaxSeaWater}");
    }
}
