using Fusion;

/// <summary>
/// One changed chest slot, sent to the state authority when a chest is closed.
/// </summary>
public struct StorageChangeInfo : INetworkStruct
{
    public int Index { get; }
    public ItemSaveDataNetworkStruct ItemSaveDataNetworkStruct { get; }

    public StorageChangeInfo(int index, ItemSaveDataNetworkStruct itemSaveDataNetworkStruct)
    {
        Index = index;
        ItemSaveDataNetworkStruct = itemSaveDataNetworkStruct;
    }
}
