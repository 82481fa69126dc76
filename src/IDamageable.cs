/// <summary>
/// A contract for anything that receives damage as one DamageInfo argument.
/// </summary>
public interface IDamageable
{
	void TakeDamage(DamageInfo damageInfo);
}
