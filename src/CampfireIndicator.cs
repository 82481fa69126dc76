/*
 * Fills one prompt for a campfire or its food table. A Campfire root shows the fuel and whether
 * cooking can start. A FoodTable root shows a take prompt naming the finished item of its linked
 * campfire. The campfire branch wins when both components are present.
 */
using Fusion;
using Fusion.Addons.DynamicCulling;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public partial class CampfireIndicator : InteractionIndicator
{
    public GameObject CampfireGroup;
    public GameObject FoodTableGroup;

    public GameObject OpenCraftingGroup;

    public GameObject TakeFoodGroup;
    [SerializeField] LocalizeStringEvent localizedStringFuel;
    [SerializeField] LocalizeStringEvent localizedStringEventTakeItem;


    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var campfire = interaction.root.GetComponent<Campfire>();
        var foodTable = interaction.root.GetComponent<FoodTable>();

        if (campfire != null)
        {
            FreshCampfire(campfire);
            return;
        }
        if (foodTable != null)
        {
            FreshFoodTable(foodTable);
        }
    }

    void FreshCampfire(Campfire campfire)
    {
        // The groups switch before the validity check, so the right layout shows even before the
        // network object is valid.
        CampfireGroup.SetActive(true);
        FoodTableGroup.SetActive(false);

        if (!campfire.Object || !campfire.Object.IsValid)
            return;

        // The cooking menu is offered only while nothing is cooking.
        OpenCraftingGroup.SetActive(!campfire.IsCooking);
        // Fills the "amount" variable, for example "3/10".
        SetStringVariable(localizedStringFuel, "amount", $"{campfire.Fuel}/{campfire.MaxFuel}");
    }

    void FreshFoodTable(FoodTable foodTable)
    {
        CampfireGroup.SetActive(false);
        FoodTableGroup.SetActive(true);

        // The food table reads all of its state from its linked campfire's network object.
        if (!foodTable.campfire.Object)
            return;

        if (!foodTable.campfire.Object.IsValid)
            return;

        if (foodTable.campfire.IsFinished)
        {
            TakeFoodGroup.SetActive(true);
            // The "operation" variable is set to the item in production, so the take prompt names
            // what is ready.
            var item = localizedStringEventTakeItem.StringReference.TryGetValue("operation", out var variableOperation);
            (variableOperation as StringVariable).Value = $"{foodTable.campfire.ItemInProduction}";
        }
        else
        {
            TakeFoodGroup.SetActive(false);
        }
    }
}
