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
        // The water station may carry any one of these three components; the first one found wins,
        // in the order distiller, bucket, extractor, and with none of them nothing is refreshed.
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
}
