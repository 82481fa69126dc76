// Stand-in for the Realistic FPS Prefab kit's PlayAudioAtPos: plays a clip from a temporary object at a point, removed after the clip's length. Not the real kit.
using UnityEngine;

public static class PlayAudioAtPos
{
    public static AudioSource PlayClipAt(this AudioClip clip, Vector3 pos, float volume = 1f, float pitch = 1f,
        float minDis = 5f, float maxDis = 15f, float rolloff = 2f)
    {
        if (clip == null) return null;
        var go = new GameObject("One shot audio");
        go.transform.position = pos;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.minDistance = minDis;
        source.maxDistance = maxDis;
        source.Play();
        Object.Destroy(go, clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        return source;
    }

    // Named form used by CampfireDisplay (volume:, minVolume:, minDis:, maxDis:).
    public static AudioSource PlayClipAt(AudioClip clip, Vector3 pos, float volume, float minVolume, float minDis, float maxDis)
        => PlayClipAt(clip, pos, Mathf.Max(volume, minVolume), 1f, minDis, maxDis, 2f);

    // Named form used by Gridiron (volumScale:, minDistance:, maxDistance:, rolloffScale:).
    public static AudioSource PlayClipAt(AudioClip clip, Vector3 pos, double volumScale, double minDistance, double maxDistance, double rolloffScale)
        => PlayClipAt(clip, pos, (float)volumScale, 1f, (float)minDistance, (float)maxDistance, (float)rolloffScale);
}
