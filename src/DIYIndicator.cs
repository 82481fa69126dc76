/*
 * Refreshes key glyphs through the base class, then sets the icon from the interaction's DIY
 * sprite and shows the key group depending on the target's components.
 */
using UnityEngine;
using UnityEngine.UI;
public class DIYIndicator : InteractionIndicator
{
    public GameObject KeyGroup;

    public Image Icon;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        //夹杂了采伐物和可破坏物以及资源，就不显示互动按键
        KeyGroup.SetActive(!(interaction.root.GetComponent<Choppable>() ||
        interaction.root.GetComponent<Breakable>() ||
        interaction.root.GetComponent<Scavengeable>()));

        Icon.sprite = interaction.DIYIndicatorIcon;
    }
}
