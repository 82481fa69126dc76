/*
 * Shows the main console prompt only when its precondition exists and is OK. It then writes a
 * fixed Open or Close into the operation variable, depending on whether the console is working.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
public class MainConsoleIndicator : InteractionIndicator
{
    public GameObject Root;

    [SerializeField]
    private LocalizeStringEvent localizedStringEventDoor;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        MainConsole mainConsole = interaction.root.GetComponent<MainConsole>();

        // Without a network object the root keeps its previous visibility.
        if (!mainConsole.Object)
        {
            return;
        }
         


        if (mainConsole.M_Precondition && mainConsole.M_Precondition.IsOK)
        {
            Root.SetActive(true);

            if (!mainConsole.IsWorking)
            {
                // These strings are literal English and are not looked up from localization.
                localizedStringEventDoor.StringReference.TryGetValue("operation", out var localizedStringFromOpen);
                (localizedStringFromOpen as StringVariable).Value = "Open";

            }
            else
            {
                localizedStringEventDoor.StringReference.TryGetValue("operation", out var localizedStringFromOpen);
                (localizedStringFromOpen as StringVariable).Value = "Close";

            }
        }
        else
        {
            Root.SetActive(false);
        }
    }

}
