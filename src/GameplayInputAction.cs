/// <summary>
/// Eight internal input actions with implicit values 0 to 7.
/// </summary>
internal enum GameplayInputAction
{
	Forward,
	Backward,
	Left,
	Right,
	QBtn,
	EBtn,
	RBtn,
	CBtn
}
