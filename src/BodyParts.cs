/// <summary>
/// Five body parts valued 0 to 4; the default value is none.
/// </summary>
public enum BodyParts
{
	none,
	torso,
	leg,
	arm,
	head
}
