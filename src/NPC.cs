/*
 * Once a second, an NPC with a nonzero idle index plays that animator action and, when the player
 * first comes within 5 units, may play a random notice clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class NPC : MonoBehaviour
{
    
    public Animator anim;
    public Texture2D icon;
    
    public int idleAnimIndex = 0;
    public AudioClip[] noticeVoice;
    public int noticeVoiceCD = 0;
    public bool voicePlayed = false;
    
    
    void Awake()
    {
        anim = GetComponent<Animator>();
        
        
    }

     void Start()
    {
        InvokeRepeating("CS", 1, 1);
    }
    void CS()
    {
        //玩家靠近说话
        if (idleAnimIndex != 0)
        {
            anim.SetInteger("Action",idleAnimIndex);
            noticeVoiceCD -= 1;
            if (Vector3.Distance(FPSPlayer.code.transform.position, transform.position) < 5)
            {
                // voicePlayed resets only when the player leaves the 5-unit radius, so each
                // approach triggers at most one clip.
                if (!voicePlayed)
                {
                    voicePlayed = true;
                    if (noticeVoiceCD < 0 && noticeVoice.Length!=0) //CD冷却
                    {
                        // The cooldown drops by one per one-second tick, so a value of 30 to 59
                        // means roughly that many seconds before the next clip.
                        noticeVoiceCD = Random.Range(30, 60);
                        PlayAudioAtPos.PlayClipAt(noticeVoice[Random.Range(0, noticeVoice.Length)], transform.position,
                            1, 1, 1.5f, 10, 2);
                    }
                }
                
            }
            else
            {
                voicePlayed = false;
            }
        }
        
    }
}
