/*
 * Plays a casing sound on collision. The AudioSource is fetched again if missing, and a random
 * clip from snds plays at half the impact speed as volume, so 4 units per second gives 2.
 */
using UnityEngine;

public class Shell : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] snds;

    public void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void OnCollisionEnter(Collision col)
    {
        if(audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        if (audioSource != null && snds.Length > 0)
        {
            audioSource.volume = col.relativeVelocity.magnitude * 0.5f;
            audioSource.PlayOneShot(snds[UnityEngine.Random.Range(0, snds.Length)]);
        }
    }
}
