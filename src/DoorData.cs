/// <summary>
/// Holds a save snapshot of one door's three networked flags, keyed by building ID.
/// </summary>
public class DoorData
{
	public int BuildingID;

	public bool Opening;

	public int BuilderID;

	public bool FaceForward;

	public bool ForwardOpening;

	public void SetDoorData(int _BuildingID, Door door)
	{
		BuildingID = _BuildingID;
		Opening = door.Opening;
		FaceForward = door.FaceForward;
		ForwardOpening = door.ForwardOpening;
	}
}
