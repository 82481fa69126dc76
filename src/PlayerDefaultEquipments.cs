/*
 * Defines an editor-created asset naming the default Item for each equipment slot, and
 * PlayerEquipmentData, its serializable per-slot save form. The data constructor that takes the
 * asset copies each slot's Item into the matching ItemSaveData through SetValues. The empty
 * constructor leaves every slot as a fresh ItemSaveData. ToString lists all thirteen slots as one
 * line of text.
 */
using UnityEngine;

[CreateAssetMenu(
    fileName = nameof(PlayerDefaultEquipments),
    menuName = "ScriptableObject/PlayerDefault/Equipments"
)]
public sealed class PlayerDefaultEquipments : ScriptableObject
{
    [SerializeField] private Item helmet; public Item Helmet => helmet;
    [SerializeField] private Item mask; public Item Mask => mask;
    [SerializeField] private Item clothes; public Item Clothes => clothes;
    [SerializeField] private Item pants; public Item Pants => pants;
    [SerializeField] private Item shoes; public Item Shoes => shoes;
    [SerializeField] private Item armor; public Item Armor => armor;
    [SerializeField] private Item backpack; public Item Backpack => backpack;
    /// <summary>
    /// Space only adds a gap between slot groups in the Inspector.
    /// </summary>
    [Space]
    [SerializeField] private Item misc1; public Item Misc1 => misc1;
    [SerializeField] private Item misc2; public Item Misc2 => misc2;
    [SerializeField] private Item misc3; public Item Misc3 => misc3;
    [SerializeField] private Item misc4; public Item Misc4 => misc4;
    [Space]
    [SerializeField] private Item gloves; public Item Gloves => gloves;
    [SerializeField] private Item rebreather; public Item Rebreather => rebreather;

}

[System.Serializable]
public sealed class PlayerEquipmentData
{
    /// <summary>
    /// Field initializers run before any constructor body, so the asset constructor can call
    /// SetValues on each slot directly.
    /// </summary>
    public ItemSaveData helmet = new ItemSaveData();
    public ItemSaveData mask = new ItemSaveData();
    public ItemSaveData clothes = new ItemSaveData();
    public ItemSaveData pants = new ItemSaveData();
    public ItemSaveData shoes = new ItemSaveData();
    public ItemSaveData armor = new ItemSaveData();
    public ItemSaveData backpack = new ItemSaveData();
    public ItemSaveData misc1 = new ItemSaveData();
    public ItemSaveData misc2 = new ItemSaveData();
    public ItemSaveData misc3 = new ItemSaveData();
    public ItemSaveData misc4 = new ItemSaveData();
    public ItemSaveData gloves = new ItemSaveData();
    public ItemSaveData rebreather = new ItemSaveData();

    /// <summary>
    /// Each slot is printed through ItemSaveData's own ToString.
    /// </summary>
    public override string ToString()
    {
        return $"helmet: {helmet}, " +
            $"mask: {mask}, " +
            $"clothes: {clothes}, " +
            $"pants: {pants}, " +
            $"shoes: {shoes}, " +
            $"armor: {armor}, " +
            $"backpack: {backpack}, " +
            $"misc1: {misc1}, " +
            $"misc2: {misc2}, " +
            $"misc3: {misc3}, " +
            $"misc4: {misc4}, " +
            $"gloves: {gloves}, " +
            $"rebreather: {rebreather}";
    }

    /// <summary>
    /// Used by serializers and for blank data.
    /// </summary>
    public PlayerEquipmentData(){ }
    /// <summary>
    /// Slots map one to one onto the asset's fields. A new slot needs a field in both classes, a
    /// copy here and an entry in ToString.
    /// </summary>
    public PlayerEquipmentData(PlayerDefaultEquipments defaultEquipments)
    {
        helmet.SetValues(defaultEquipments.Helmet);
        mask.SetValues(defaultEquipments.Mask);
        clothes.SetValues(defaultEquipments.Clothes);
        pants.SetValues(defaultEquipments.Pants);
        shoes.SetValues(defaultEquipments.Shoes);
        armor.SetValues(defaultEquipments.Armor);
        backpack.SetValues(defaultEquipments.Backpack);
        misc1.SetValues(defaultEquipments.Misc1);
        misc2.SetValues(defaultEquipments.Misc2);
        misc3.SetValues(defaultEquipments.Misc3);
        misc4.SetValues(defaultEquipments.Misc4);
        gloves.SetValues(defaultEquipments.Gloves);
        rebreather.SetValues(defaultEquipments.Rebreather);
    }
}
