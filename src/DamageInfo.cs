/*
 * An immutable damage payload in which every field is optional and defaults to zero, null or
 * false.
 */
using UnityEngine;

public sealed record DamageInfo(float Damage = 0, Transform Source = null, bool IsMeleeWeapon = false, DamageableBodyPartType? BodyPartType = null, Vector3 ContactPoint = default);
