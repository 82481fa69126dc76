/*
 * Gives a WaterDistriller its visible water and interaction hooks. Adding water, drinking and
 * filling bottles are passed straight to it, while WaterChanged turns its WaterAmount into the
 * height and size of a water plane and refreshes the prompt.
 */
using UnityEngine;

public class WaterBucket : MonoBehaviour
{
    public WaterDistriller M_WaterDistriller;
    public Transform Waterplane;
    public AudioClip sndRefillTank;
    public AudioClip sndRefillBottle;
    public ParticleSystem WaterDrop;

    private float waterValue;

    [SerializeField] private Interaction Interaction;
    private WaterDistrillerIndicator M_Indicator => Interaction.InteractionIndicator as WaterDistrillerIndicator;
    public float MaxFreshWater = 10;

    

    private void Awake()
    {
        Waterplane.gameObject.SetActive(false);
    }

    public void AddWater(float waterAmount)
    {
        M_WaterDistriller.WaterAmount += waterAmount;
    }

    public void StartDropWater()
    {
        // Skips Play while the drip is already playing, so it isn't restarted on each call.
        if(!WaterDrop.isPlaying)
            WaterDrop.Play();
    }

    public void StopDropWater()
    {
        WaterDrop.Stop();
    }

    public void WaterChanged()
    {
        // Fill ratio against MaxFreshWater: 5 of 10 gives 0.5, a plane height of 3 and an x/z
        // scale of 1.1.
        waterValue = M_WaterDistriller.WaterAmount / MaxFreshWater;
        Waterplane.localPosition=new Vector3(0,waterValue,0);
        float yRemap = waterValue * 6;
        Waterplane.localPosition = new Vector3(0, yRemap, 0);
        Waterplane.localScale = new Vector3(1+0.2f* waterValue, 1, 1 + 0.2f * waterValue);
        // Below 0.1 units the plane is hidden rather than shown at near-zero height.
        Waterplane.gameObject.SetActive(M_WaterDistriller.WaterAmount < 0.1f ? false : true);
        Interaction.RefreshDisplay();
    }
    public void RefreshDisplay()
    {
        Interaction.RefreshDisplay();
    }
    public void DrinkWater()
    {
        M_WaterDistriller.DrinkWater();
    }

    public void FullFreshBottle()
    {
        M_WaterDistriller.TakeWater();
    }


}
