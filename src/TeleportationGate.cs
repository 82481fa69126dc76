/*
 * Moves the local player to a destination and switches the world between an interior look and the
 * normal outdoor look. A gate with GoInside set shows its ToggleGroup, calms the ocean wind, turns
 * the direct light off, applies the interior sky profile and hides the world effects. Any other
 * gate undoes all of this and hides its group.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public partial class TeleportationGate : MonoBehaviour
{
    public List<GameObject> ToggleGroup = new List<GameObject>();
    
    public Transform Target;
    public Vector3 TargetPos;
    public Vector3 Forward;
    
    public bool GoInside;

    public AudioClip TranslateClip;
    
    void Start()
    {
        // Five seconds after start, CloseGroup hides the group of an inside gate.
        Invoke(nameof(CloseGroup), 5);
    }

    public void CloseGroup()
    {
        if (GoInside)
        {
            for (int i = 0; i < ToggleGroup.Count; i++)
            {
                ToggleGroup[i].SetActive(false);
            }
        }
    }
    
    public void Interact()
    {
        // A Target transform takes precedence over TargetPos and Forward; either way the player
        // lands two units above the destination.
        if(Target)
        {
            FPSPlayer.code.transform.position = Target.transform.position + new Vector3(0, 2, 0);
            FPSPlayer.code.MouseLookComponent.transform.forward = Target.forward;
        }
        else
        {
            FPSPlayer.code.transform.position = TargetPos + new Vector3(0, 2, 0);
            FPSPlayer.code.MouseLookComponent.transform.forward = Forward;
        }
        
        FPSPlayer.code.MouseLookComponent.SetDirction();

        if (GoInside)
        {
            for (int i = 0; i < ToggleGroup.Count; i++)
            {
                ToggleGroup[i].SetActive(true);
            }
            
            // Both branches set InTheSpecialScene, so it follows the kind of the last gate used.
            WorldScene.code.InTheSpecialScene = true;
            Crest.OceanRenderer.Instance._globalWindSpeed = 5f;
            EnviroSky.instance.directVolumeLight.Light.intensity = 0;
            EnviroSky.instance.profile = WorldScene.code.Interior;
            EnviroSky.instance.ApplyProfile(EnviroSky.instance.profile);
            WorldScene.code.WorldEffect.SetActive(false);
        }
        else
        {
            WorldScene.code.InTheSpecialScene = false;
            EnviroSky.instance.directVolumeLight.Light.intensity = 1;
            Crest.OceanRenderer.Instance._globalWindSpeed = 150;
            EnviroSky.instance.profile = WorldScene.code.Nomal;
            EnviroSky.instance.ApplyProfile(EnviroSky.instance.profile);
            WorldScene.code.WorldEffect.SetActive(true);

            for (int i = 0; i < ToggleGroup.Count; i++)
            {
                ToggleGroup[i].SetActive(false);
            }
        }
        
        RM.code.PlayOneShot(TranslateClip, 1);
    }
} 
