/*
 * After the base refresh, building pieces get the key hint turned on, labelled with the interact
 * action's key code name, and their own DisplayName as the interaction text.
 */
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 专门适配建造系统使用的交互指示器
/// </summary>
public sealed class InteractionIndicatorBuilding : InteractionIndicatorBasic
{
    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);
        // Roots without a BuildingPiece keep the base refresh unchanged.
        if (!interaction.root.TryGetComponent(out BuildingPiece building))
            return;

        keycodeGroup.gameObject.SetActive(true);
        tmpKeycode.text = InputManager.Instance.InteractKeyAction.keyCode.ToString();
        tmpInteraction.text = building.DisplayName;
    }
}
