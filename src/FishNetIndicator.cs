/*
 * Writes the trap's caught count and capacity into the prompt's amount variable as
 * caught/capacity, for example 3/10, but only once the trap's network object exists and is valid.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
/// <summary>
/// Shows the fish trap's catch count.
/// </summary>
public class FishNetIndicator : InteractionIndicator
{
    [SerializeField]
    private LocalizeStringEvent localizedStringFishTrap;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        var fishTrap = interaction.root.GetComponent<FishTrap>();
        if (!fishTrap.Object || !fishTrap.Object.IsValid)
            return;

        SetStringVariable(localizedStringFishTrap, "amount", $"{fishTrap.FishCaughtAmount}/{fishTrap.fishCapacity}");
    }
}
