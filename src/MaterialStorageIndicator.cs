/*
 * Shows the add and take groups for a material storage according to its two licenses, and fills
 * each text with the stored material's display name. The storage's network object must exist and
 * be valid first.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

/// <summary>
/// 材料容器的指示牌
/// </summary>
public class MaterialStorageIndicator : InteractionIndicator
{
    //增加材料组
    public GameObject AddMaterialGroup;

    //增加材料文本
    public LocalizeStringEvent AddMaterialText;

    //取出材料组
    public GameObject TakeMaterialGroup;

    //取出材料的文本
    public LocalizeStringEvent TakeMaterialText;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        MaterialStorage materialStorage = interaction.root.GetComponent<MaterialStorage>();
        if (!materialStorage.Object)
        {
            return;
        }
        if (!materialStorage.Object.IsValid)
        {
            return;
        }

        //我拥有未完成的增加许可证
        if (materialStorage.GetLicense(true))
        {
            AddMaterialGroup.SetActive(true);

            AddMaterialText.StringReference.TryGetValue("itemName", out var localizedItemName);
            (localizedItemName as StringVariable).Value = materialStorage.StorageMaterial.GetComponent<Item>().GetDisplayName();
        }
        else
        {
            AddMaterialGroup.SetActive(false);
        }

        //我拥有未完成的移除许可证
        if (materialStorage.GetLicense(false))
        {
            TakeMaterialGroup.SetActive(true);

            // The take text uses the itemInProduction variable while the add text uses itemName;
            // both receive the same name.
            TakeMaterialText.StringReference.TryGetValue("itemInProduction", out var localizedItemName);
            (localizedItemName as StringVariable).Value = materialStorage.StorageMaterial.GetComponent<Item>().GetDisplayName();
        }
        else
        {
            TakeMaterialGroup.SetActive(false);
        }
    }

}
