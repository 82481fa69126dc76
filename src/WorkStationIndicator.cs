/*
 * Picks the workstation prompt from its state. Finished shows the take group naming the crafted
 * item, working shows the working group, and idle shows the open group labelled with the
 * building's display name.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class WorkStationIndicator : InteractionIndicator
{
    public GameObject OpenGroup;

    public GameObject TakeGroup;

    public GameObject WoringGroup;

    [SerializeField] private LocalizeStringEvent NameTxt;

    [SerializeField] private LocalizeStringEvent ItemTxt;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        var workStation = interaction.root.GetComponent<Workstation>();

        // ReSharper disable once Unity.PerformanceCriticalCodeNullComparison
        if (workStation.Object == null)
        {
            // Nothing is updated until the workstation's network object exists.
            return;
        }

        if (workStation.IsFinished)
        {
            TakeGroup.SetActive(true);
            OpenGroup.SetActive(false);
            WoringGroup.SetActive(false);
            ItemTxt.StringReference.TryGetValue("itemInProduction", out UnityEngine.Localization.SmartFormat.PersistentVariables.IVariable variable);
            var stringVariable = variable as StringVariable;
            // Looked up by ItemCraftable with TryGetValue. On a miss, the 'itemInProduction' text
            // keeps its previous value.
            if (RM.code.ItemDictionary.TryGetValue(workStation.ItemCraftable, out Item itemInProduction))
            {
                stringVariable!.Value = itemInProduction.DisplayName;
            }
        }
        else
        {
            if (workStation.IsWorking)
            {
                WoringGroup.SetActive(true);
                TakeGroup.SetActive(false);
                OpenGroup.SetActive(false);
            }
            else
            {
                TakeGroup.SetActive(false);
                WoringGroup.SetActive(false);
                OpenGroup.SetActive(true);
                // The open prompt's 'operation' variable takes the name of the BuildingPiece on
                // the same object, so the workstation needs that component.
                NameTxt.StringReference.TryGetValue("operation", out UnityEngine.Localization.SmartFormat.PersistentVariables.IVariable operation);
                ((operation as StringVariable)!).Value = workStation.GetComponent<BuildingPiece>().DisplayName;
            }
        }
    }
}
