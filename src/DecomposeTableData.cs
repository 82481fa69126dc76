/// <summary>
/// Holds a save snapshot of one decompose table's finished flag, tick count, item ID and batch
/// count, keyed by building ID.
/// </summary>
public class DecomposeTableData
{
	public int BuildingID;

	public bool IsFinished;

	public int Timer;

	public int ItemID;

	public int Piles;

	public void SetDecomposeTableData(int id, DecomposeTable decomposeTable)
	{
		BuildingID = id;
		IsFinished = decomposeTable.IsFinished;
		Timer = decomposeTable.DecomposeTimer;
		ItemID = decomposeTable.DecomposeItem;
		Piles = decomposeTable.Piles;
	}
}
