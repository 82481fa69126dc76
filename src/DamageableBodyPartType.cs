/// <summary>
/// Values run 1 to 4, so a default 0 names no member.
/// </summary>
public enum DamageableBodyPartType
{
	Other = 1,
	Head,
	Body,
	Limb
}
