/*
 * Hook reacts to triggers only while its rod is fishing. Entering the object named "Water
 * Collider" snaps it upright to the water's height and freezes it; the first entry in a cast plays
 * a splash and consumes one bait half a second later. Any other trigger except "Ocean" or "head"
 * resets the rod.
 */
using UnityEngine;

public class Hook : MonoBehaviour
{
    public FishingRod M_FishingRod;
    public AudioClip SndInToWater;
    public bool EnableSound;
    void Awake()
    {
        GetComponent<Rigidbody>().isKinematic = true;
        EnableSound = false;
    }
    private void OnTriggerEnter(Collider other)
    {
        if (!M_FishingRod.IsFishing) return;
        if (other.gameObject.name == "Water Collider")
        {
            transform.up = Vector3.up;
            transform.position = new Vector3(transform.position.x, other.transform.position.y, transform.position.z);
            GetComponent<Rigidbody>().isKinematic = true;

            if (EnableSound)
            {
                RM.code.PlayOneShot(SndInToWater);
                Invoke(nameof(ConsumeBait), 0.5f);
                // Cleared so that bait is consumed once per cast; ThrowHook sets it again.
                EnableSound = false;
            }
        }
        else if (other.gameObject.name != "Ocean" && other.gameObject.name != "head" && M_FishingRod.IsFishing)
        {
            M_FishingRod.ResetState(0);
        }
    }

    void ConsumeBait()
    {
        Global.code.Player.ConsumeItem(RM.code.FishBait.ItemID, 1);
    }
}
