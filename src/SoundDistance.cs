/*
 * On start, plays clip after a delay of distance divided by 250 seconds from the player. A
 * high-pass cutoff that rises with distance thins out far sounds.
 */
using UnityEngine;
using System.Collections;

public sealed class SoundDistance : MonoBehaviour
{
    public AudioClip clip;
    public float minPitch, maxPitch;

    public void Start()
    {
        if (clip != null)
            StartCoroutine(Play(clip));

        // The cutoff is zeroed here, and the delayed Play replaces it later.
        GetComponent<AudioHighPassFilter>().cutoffFrequency = 0;
    }

    public IEnumerator Play(AudioClip snd)
    {
        if (Global.code != null)
        {
            float distance = Vector3.Distance(FPSPlayer.code.transform.position, transform.position);

            // Example: a sound 500 units away waits 2 seconds.
            yield return new WaitForSeconds(distance / 250);
            AudioHighPassFilter AHPF = GetComponent<AudioHighPassFilter>();
            // Example: at 100 units the cutoff is 600 Hz. Under 50 units the value is negative, so
            // the filter is disabled.
            AHPF.cutoffFrequency = (distance - 50) * 12;
            if (AHPF.cutoffFrequency < 0)
            {
                AHPF.enabled = false;
            }
            else
            {
                AHPF.enabled = true;
            }
            GetComponent<AudioSource>().clip = snd;
            GetComponent<AudioSource>().Play();
        }
    }
}
