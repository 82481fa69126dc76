using Ballistics;
using UnityEngine;


/// <summary>
/// 身体部位。用于对IDamageable传递身体部位
/// </summary>
public sealed class DamageableBodyPart : MonoBehaviour
{
    public DamageableBodyPartType crashtype = DamageableBodyPartType.Other;
    public GameObject mainObj;

    private BallisticObject _ballisticObject;
    private LivingBallisticObject _livingBallisticObject;
    
    private void Awake()
    {
        _ballisticObject = GetComponent<BallisticObject>();
        _livingBallisticObject = GetComponent<LivingBallisticObject>();
    }

    public void ApplyDamage(DamageInfo damageInfo)
    {
        if (damageInfo == null) return;//没信息

        // Zero or negative damage stops here, before the friendly-fire check and the owner lookup.
        if (damageInfo.Damage <= 0) return;//没伤害，很可能是只有supressInfo的空信息

        // Damage is dropped when both the source and the owner have a Character component.
        if (damageInfo.Source.GetComponent<Character>() && mainObj.GetComponent<Character>()) return;//友伤

        if (mainObj.TryGetComponent<IDamageable>(out var damageable))
        {

            // The copy carries the hit zone's type; the caller's DamageInfo is left unchanged.
            damageable.TakeDamage(damageInfo with
            {
                BodyPartType = crashtype
            });
        }
        else
        {
            Debug.LogError("DamageableBodyPart: " + name + "'s MainObj has no component that implement IDamageable");
        }
    }
}
