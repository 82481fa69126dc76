/*
 * Runs a detector that beeps and flashes more often as the nearest registered Choppable of the
 * selected type gets closer, draining the equipped item's Condition while it works.
 * SetWorkingState arms it for an item. Update handles the drain, the mouse-button type stepping,
 * the distance search and the beep timing. ToggleDetector switches the working state, which also
 * shows or hides NomalPart. The charge bar is refreshed every frame, even while stopped.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetalDetector : MonoBehaviour
{
    public ChoppableType CurType;

    public AudioClip audioClip;

    public Animation M_Light;

    public TextMeshProUGUI TypeTxt;

    public TextMeshProUGUI DistanceTxt;

    public Image PowerImage;
    
    public GameObject NomalPart;
    
    [Header("电量损耗部分")] 
    public float PowerConsumingRate;

    public bool StartWorking;

    public bool working;

    private List<Choppable> choppables = new List<Choppable>();
        
    /// <summary>
    /// Seconds since the last beep; it is not cleared when the target leaves range.
    /// </summary>
    private float timer;

    /// <summary>
    /// Interval between beeps, derived from nearestDistance in Update.
    /// </summary>
    private float gargeTime;
    
    private Light _light;

    public Item ItemMetalDetector;
    
    private float remainPower;
    
    public float nearestDistance;

    public bool Working
    {
        get => working;
        set
        {
            // Unlike ToggleDetector, the setter applies even an unchanged value.
            working = value;
            NomalPart.SetActive(working);
        }
    }

    private void Start()
    {
        // The Light sits on the same object as the Animation. It starts off, and the distance
        // starts at infinity so nothing counts as in range before the first search.
        _light          = M_Light.GetComponent<Light>();
        _light.enabled  = false;
        nearestDistance = float.PositiveInfinity;
        TypeTxt.text    = CurType.ToString();
    }

    public void SetWorkingState(bool state, Item _Detector = null)
    {
        DistanceTxt.text  = "∞";
        StartWorking = state;
        ItemMetalDetector = _Detector;
        if (!StartWorking)
        {
            Working = false;

            Global.code.uiCombat.HideMetalDetectorPenal();

            return;
        }
        // Arming sets Working straight away, but only for an item with charge left.
        Working = ItemMetalDetector && ItemMetalDetector.Condition > 0f;
        Global.code.uiCombat.ShowMetalDetectorPenal();
    }

    public void ToggleDetector(bool work)
    {
        // No change means an early return, so stopping an already stopped detector leaves the text
        // and light as they are.
        if (Working == work)
        {
            return;
        }
        if (work)
        {
            Working = work && ItemMetalDetector && ItemMetalDetector.Condition > 0f; 
        }
        else
        {
            Working = false;
            DistanceTxt.text = "∞";
            if (_light.enabled)
            {
                _light.enabled = false;
            }
        }
    }

    private void Update()
    {
        if (StartWorking)
        {
            if (ItemMetalDetector)
            {
                // Condition is checked before the drain, so the frame that crosses zero still
                // drains and searches; the next frame stops through ToggleDetector(false).
                if (Working && ItemMetalDetector.Condition > 0f)
                {
                    ItemMetalDetector.Condition -= Time.deltaTime * PowerConsumingRate;
                    if (PlayerWeapons.code.StartWithQuickSlot)
                    {
                        Global.code.uiCombat.RefreshQuickSlot();
                    }

                    if (Input.GetMouseButtonDown(0))
                    {
                        // A left click steps the type down to a floor of 0 and a right click steps
                        // it up to a cap of 2, so three types can be chosen.
                        if (CurType > 0)
                        {
                            CurType = (ChoppableType) ((int) CurType - 1);
                            TypeTxt.text = CurType.ToString();
                        }
                    }
                    else if (Input.GetMouseButtonDown(1))
                    {
                        if (CurType < (ChoppableType) 2)
                        {
                            CurType = (ChoppableType) ((int) CurType + 1);
                        }
                        TypeTxt.text = CurType.ToString();
                    }
                    
                    GetNearestObject();
                    // Within 200 the interval is distance / 20 up to 30 and distance / 10 beyond,
                    // clamped to 0.3–5 s; 12 gives 0.6 s, 80 gives 8, clamped to 5, and 4 gives
                    // 0.2, clamped to 0.3.
                    if (nearestDistance <= 200)
                    {
                        if (!_light.enabled)
                        {
                            _light.enabled = true;
                        }

                        if (nearestDistance <= 30)
                        {
                            gargeTime = nearestDistance / 20;
                        }
                        else
                        {
                            gargeTime = nearestDistance / 10;
                        }

                        gargeTime = Mathf.Clamp(gargeTime, 0.3f, 5);
        
                        timer += Time.deltaTime;
                        if (timer >= gargeTime)
                        {
                            timer = 0f;
                            RM.code.PlayOneShot(audioClip);
                            M_Light.Play();
                        }

                        DistanceTxt.text = nearestDistance.ToString("f1");
                    }
                    else
                    {
                        // Out of range, the flash animation stops and the readout and light are
                        // reset.
                        M_Light.Stop();

                        DistanceTxt.text = "∞";
                        if (_light.enabled)
                        {
                            _light.enabled = false;
                        }
                    }
                }
                else
                {
                    ToggleDetector(false);
                }
            }
            else
            {
                ToggleDetector(false);
            }
        }
        else
        {
            ToggleDetector(false);
        }

        if (ItemMetalDetector)
        {
            remainPower = ItemMetalDetector.Condition / ItemMetalDetector.MaxCondition;
        }
        else
        {
            remainPower = 0f;
        }

        PowerImage.fillAmount = remainPower;

        // Same colour bands as the charge bar: white above 0.5, yellow above 0.2, red at 0.2 or
        // below.
        if (remainPower is > 0.2f and <= 0.5f)
        {
            PowerImage.color = Color.yellow;
        }
        else if (remainPower <= 0.2f)
        {
            PowerImage.color = Color.red;
        }
        else
        {
            PowerImage.color = Color.white;
        }
    }

    /// <summary>
    /// Rebuilds the filtered list of the world's choppables of CurType on every call and keeps the
    /// smallest straight-line distance, skipping destroyed entries. With no match the distance
    /// stays infinite and fails the 200 check.
    /// </summary>
    public void GetNearestObject()
    {
        choppables         = WorldScene.code.choppables.FindAll(t => t.M_ChoppableType == CurType);
        nearestDistance    = float.PositiveInfinity;
        foreach (var t in choppables)
        {
            if (t)
            {
                float distance = Vector3.Distance(t.transform.position, transform.position);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                }
            }
        }
    }
}
