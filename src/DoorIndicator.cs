/*
 * Fills the door prompt's operation text with the localized open or close verb for the target door
 * or window. After the base key-glyph refresh, it reads the door's networked state only once its
 * network object exists and is valid. It then picks one of four strings from the player's build
 * controller by the Opening and IsWindow flags.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
public class DoorIndicator : InteractionIndicator
{
    [SerializeField]
    private LocalizeStringEvent localizedStringEventDoor;
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        Door door = interaction.root.GetComponent<Door>();
        // Both checks must pass before Opening or IsWindow are read; otherwise the text keeps its
        // previous value.
        if (door.Object)
        {
            if (door.Object.IsValid)
            {
                // An opening door offers the close action, so the verb is the opposite of the
                // current state.
                if (door.Opening)
                {
                    if (!door.IsWindow)
                    {
                        localizedStringEventDoor.StringReference.TryGetValue("operation", out var localizedStringFromStopGame);
                        (localizedStringFromStopGame as StringVariable).Value = Global.code.Player.MyBuildController.CloseDoor.GetLocalizedString();
                    }
                    else
                    {
                        localizedStringEventDoor.StringReference.TryGetValue("operation", out var localizedStringFromCloseWindow);
                        (localizedStringFromCloseWindow as StringVariable).Value = Global.code.Player.MyBuildController.CloseWindow.GetLocalizedString();
                    }

                }
                else
                {
                    if (!door.IsWindow)
                    {
                        localizedStringEventDoor.StringReference.TryGetValue("operation", out var localizedStringFromStopGame);
                        (localizedStringFromStopGame as StringVariable).Value = Global.code.Player.MyBuildController.OpenDoor.GetLocalizedString();
                    }
                    else
                    {
                        localizedStringEventDoor.StringReference.TryGetValue("operation", out var localizedStringFromOpenWindow);
                        (localizedStringFromOpenWindow as StringVariable).Value = Global.code.Player.MyBuildController.OpenWindow.GetLocalizedString();
                    }
                }
            }
        }
    }
}
