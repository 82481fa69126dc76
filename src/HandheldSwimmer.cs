/*
 * Drives a handheld swimming device tied to an Item whose Condition acts as charge.
 * SetWorkingState arms or disarms it. While armed, Update runs the motor only while the left mouse
 * button is held outside the GUI and charge remains, and drains Condition as it runs. Working
 * mirrors into FPSPlayer.code.SwimmerMove, and ToogleSwimmer sets the rotor plus the light and
 * volume targets. Update eases light and volume toward those targets and refreshes the speed,
 * charge and depth readouts each frame.
 */
using Crest;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HandheldSwimmer : MonoBehaviour
{
    public UnityEngine.Light M_Light;
    
    public AudioSource M_AudioSource;
    
    public HeliRotorController RotorController;
    
    public TextMeshProUGUI SpeedValue;
    
    public Image SpeedImage;
    
    public TextMeshProUGUI PowerValue;
    
    public Image PowerImage;
    
    public TextMeshProUGUI DeapValue;
    
    public bool StartWorking;

    public float disBelowOcean;
    
    /// <summary>
    /// Condition drained per second while the motor runs.
    /// </summary>
    public float PowerConsumingRate;

    private bool working;
    
    private float remainPower;
    
    private float volumeValue;
    
    private float lightValue;

    private Item ItemSwimmer;

    public bool Working
    {
        get => working;
        set
        {
            // Repeats are ignored, so SwimmerMove is written only on a real change.
            if (working == value)
            {
                return;
            }

            working = value;

            FPSPlayer.code.SwimmerMove = working;
        }
    }

    public void SetWorkingState(bool state, Item _Swimmer = null)
    {
        ItemSwimmer  = _Swimmer;
        StartWorking = state;

        // Disarming zeroes light and volume at once instead of fading, and stops the rotor.
        // Working itself is cleared by the next Update through ToogleSwimmer(false).
        if (!StartWorking)
        {
            lightValue = 0f;
            M_Light.intensity = lightValue;
            
            RotorController.SetRotor(false);
            
            volumeValue      = 0f;
            M_AudioSource.volume = volumeValue;
            
            Global.code.uiCombat.ToggleElectricObjPenal(false, true);
            return;
        }
        Global.code.uiCombat.ToggleElectricObjPenal(true, ItemSwimmer);
    }

    public void Update()
    {
        if (StartWorking)
        {
            if (ItemSwimmer)
            {
                if (Input.GetMouseButton(0) && !Global.code.OnGUI)
                {
                    ToogleSwimmer(true);
                }
                else
                {
                    ToogleSwimmer(false);
                }

                if (Working)
                {
                    if (ItemSwimmer.Condition > 0f)
                    {
                        // Drains rate times frame time; rate 2 at 0.02 s per frame removes 0.04,
                        // and the result is clamped at zero.
                        ItemSwimmer.Condition -= Time.deltaTime * PowerConsumingRate;
                        if (ItemSwimmer.Condition <= 0f)
                        {
                            ItemSwimmer.Condition = 0f;
                        }
                            
                        if (PlayerWeapons.code.StartWithQuickSlot)
                        {
                            Global.code.uiCombat.RefreshQuickSlot();
                        }
                    }
                    else
                    {
                        // With an empty charge the motor stops even with the button held, and
                        // ToogleSwimmer(true) refuses it on later frames.
                        ToogleSwimmer(false); 
                    }
                }
            }
            else
            {
                ToogleSwimmer(false);
            }

        }
        else
        {
            ToogleSwimmer(false);
        }
        
        // Mathf.Lerp clamps its factor. Volume moves by 3 × deltaTime per frame, while the light
        // uses 30 × deltaTime and snaps to its target once deltaTime exceeds 1/30 s.
        M_AudioSource.volume = Mathf.Lerp(M_AudioSource.volume, volumeValue, Time.deltaTime * 3f);
        
        M_Light.intensity = Mathf.Lerp(M_Light.intensity, lightValue, 10 * Time.deltaTime * 3f);

        // A force magnitude of 2.5 shows "25.0" and fills a quarter of the bar, which is full at
        // 10.
        SpeedValue.text = (FPSRigidBodyWalker.code.SwimmerShowFoece.magnitude * 10).ToString("f1");
        
        SpeedImage.fillAmount = FPSRigidBodyWalker.code.SwimmerShowFoece.magnitude / 10f;

        if (ItemSwimmer)
        {
            // Charge as a whole percentage of MaxCondition; 30 of 120 shows "25%".
            PowerValue.text = (ItemSwimmer.Condition * 100 / ItemSwimmer.MaxCondition).ToString("f0") + "%";
        }
        else
        {
            PowerValue.text = "0%";
        }
        
        DeapValue.text = OceanRenderer.Instance.ViewerHeightAboveWater.ToString("f0") + " m";

        if (ItemSwimmer)
        {
            remainPower = ItemSwimmer.Condition / ItemSwimmer.MaxCondition;
        }
        else
        {
            remainPower = 0f;
        }
        
        PowerImage.fillAmount = remainPower;
        
        // Above 0.5 is white, above 0.2 up to 0.5 is yellow, and 0.2 or below is red, including no
        // item.
        if (remainPower is > 0.2f and <= 0.5f)
        {
            PowerValue.color = Color.yellow;
            PowerImage.color = Color.yellow;
        }
        else if (remainPower <= 0.2f)
        {
            PowerValue.color = Color.red;
            PowerImage.color = Color.red;
        }
        else
        {
            PowerValue.color = Color.white;
            PowerImage.color = Color.white;
        }
    }

    /// <summary>
    /// A request to start can still leave Working false when there is no item or no charge; rotor,
    /// volume and light targets follow the resulting state.
    /// </summary>
    public void ToogleSwimmer(bool work)
    {
        if (Working == work)
        {
            return;
        }

        if (work)
        {
            Working = work && ItemSwimmer && ItemSwimmer.Condition > 0f;
        }
        else
        {
            Working = work;
        }
        
        RotorController.SetRotor(Working);
        
        volumeValue = Working ? 1 : 0;
        
        lightValue = Working ? 1 : 0;
    }
}
