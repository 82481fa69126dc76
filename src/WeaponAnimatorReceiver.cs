/*
 * Handles calls from animation events on the weapon. It shows or hides the arrow object, turns the
 * melee hit processor on for the length of a swing, plays sounds and shakes the camera. It also
 * reports whether the Animator is idle.
 */
using UnityEngine;

public sealed class WeaponAnimatorReceiver : MonoBehaviour
{
	[SerializeField]
	public GameObject arrowPrefab;

	[SerializeField]
	public PlayerMeleeWeaponProcessor playerMeleeWeaponProccessor;

	public AudioClip[] soundClips;

	public void HideArrow()
	{
		arrowPrefab.SetActive(value: false);
	}

	public void ShowArrow()
	{
		arrowPrefab.SetActive(value: true);
	}

	public void Repair()
	{
	}

	public void BeginMeleeWeaponAttack()
	{
		// Stays active until EndMeleeWeaponAttack, so hits count only during that window.
		playerMeleeWeaponProccessor.gameObject.SetActive(value: true);
		Global.code.Player.Stamina -= Global.code.Player.weaponInHand.staminaCost;
		// Skips the sound for an empty array.
		if (Global.code.Player.weaponInHand.firingSounds.Length != 0)
		{
			RM.code.PlayOneShot(Global.code.Player.weaponInHand.firingSounds[Random.Range(0, Global.code.Player.weaponInHand.firingSounds.Length)], Random.Range(0.9f, 1.1f));
		}
	}

	public void EndMeleeWeaponAttack()
	{
		playerMeleeWeaponProccessor.gameObject.SetActive(value: false);
	}

	public void ShakeCamera(int intensity)
	{
		RPGCamera.code.HitScreenEffect(intensity);
	}

	public void PlaySoundClip(int index)
	{
		// The index must fall within soundClips.
		RM.code.PlayOneShot(soundClips[index], 1f);
	}

	public bool IsInIdleState()
	{
		// Only layer 0 is checked.
		return GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsTag("idle");
	}
}
