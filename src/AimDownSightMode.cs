/// <summary>
/// Three aim-down-sight modes with explicit values 0, 1 and 2; SettingProfile stores one of them.
/// </summary>
public enum AimDownSightMode {
	Hold = 0,
	Toggle = 1,
	Mixed = 2
}
