/*
 * Crossfades between peaceful and combat music. Every three seconds CS sets isInCombat when any
 * character not tagged "D" is within 40 units of the player. Update then moves each volume toward
 * 0 or 1. The first instance becomes the static code.
 */
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public static MusicPlayer code;
    public AudioSource audioSourcePeaceful;
    public AudioSource audioSourceCombat;
    public bool isInCombat = false;
    public void Awake()
    {
        if (code == null)
        {
            code = this;
        }
    }

    public void Start()
    {
        InvokeRepeating("CS", 3, 3);
    }

    public void CS()
    {
        isInCombat = false;

        foreach (var item in WorldScene.code.allCharacters.items)
        {
            if (item && item.tag != "D" && Vector3.Distance(item.position, FPSPlayer.code.myTransform.position) < 40f)
            {
                isInCombat = true;
                break;
            }
        }
    }

    public void Update()
    {
        if (isInCombat)
        {
            // Lerping by deltaTime eases the volume in gradually. At 60 fps this closes about 63%
            // of the remaining gap each second.
            audioSourcePeaceful.volume = Mathf.Lerp(audioSourcePeaceful.volume, 0, Time.deltaTime * 1f);
            audioSourceCombat.volume = Mathf.Lerp(audioSourceCombat.volume, 1, Time.deltaTime * 1f);
        }
        else
        {
            audioSourcePeaceful.volume = Mathf.Lerp(audioSourcePeaceful.volume, 1, Time.deltaTime * 1f);
            audioSourceCombat.volume = Mathf.Lerp(audioSourceCombat.volume, 0, Time.deltaTime * 1f);
        }
    }
}
