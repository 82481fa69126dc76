/// <summary>
/// Six animal states with implicit values 0 to 5.
/// </summary>
public enum AnimalState
{
	AttackPlayer,
	Bite,
	Dead,
	DeadSink,
	NoTarget,
	Escape
}
