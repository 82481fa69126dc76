/*
 * Do plays a random clip from audioClip at this object's position. It uses maxDistanceOverride as
 * the maximum distance when that value is positive, and 20 otherwise.
 */
using UnityEngine;

public class RandomSound : MonoBehaviour
{
    public AudioClip[] audioClip;
    public float audioLengthOverride = 2;
    public float maxDistanceOverride = 0;

    public void Do()
    {
        if (maxDistanceOverride > 0)
        {
            PlayAudioAtPos.PlayClipAt(audioClip[Random.Range(0, audioClip.Length)], transform.position, 1, 1, 6, maxDistanceOverride, audioLengthOverride);
        }
        else
        {
            PlayAudioAtPos.PlayClipAt(audioClip[Random.Range(0, audioClip.Length)], transform.position, 1, 1, 6, 20, audioLengthOverride);
        }
    }
}
