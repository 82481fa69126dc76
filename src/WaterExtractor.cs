/*
 * Drives a pump attached to a WaterDistriller. While it runs, the client whose player is the
 * distiller's ControllerID asks the distiller for seawater every 2 seconds. That client also stops
 * the pump when its focus moves off this object. AddSeaWater and SetRockingRodState only forward
 * requests to the distiller. OnAddSeaWater and OnSetRockingRodState update the local visuals and
 * the isWorking flag that Update reads.
 */
using Fusion;
using UnityEngine;

public class WaterExtractor : MonoBehaviour
{
    public WaterDistriller M_WaterDistriller;
    public Transform WaterPlane;
    public ParticleSystem WaterDrop;
    public Animation RockingRod;
    public AudioSource RockingRodAudio;
    private bool isWorking;
    private float OneRoundTimer;
    private float waterValue;
    private void Awake()
    {
        // The water plane stays hidden until OnAddSeaWater finds enough seawater.
        WaterPlane.gameObject.SetActive(false);
    }
    private void Update()
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
        {
            return;
        }

        // Skips frames until the distiller's network object exists, since ControllerID cannot be
        // read before then.
        if (!M_WaterDistriller.Object)
        {
            return;
        }

        if (M_WaterDistriller.ControllerID == Mainframe.code.M_GlobalData.Runner.LocalPlayer)
        {
            if (isWorking)
            {
                OneRoundTimer += Time.deltaTime;
                // Two seconds of pumping add one batch of seawater, and the leftover time is
                // dropped when the timer resets.
                if (OneRoundTimer >= 2)
                {
                    OneRoundTimer = 0;
                    AddSeaWater();
                }
                // Stops pumping when the player is focused on nothing, or on an interaction whose
                // root is another object.
                if (Global.code.Player.FocusedInteraction == null || (Global.code.Player.FocusedInteraction && Global.code.Player.FocusedInteraction.root != transform))
                {
                    SetRockingRodState(false);
                }
            }
         
        }
    }
    public void AddSeaWater()
    {
        M_WaterDistriller.AddSeaWater(false);
    }
    public void OnAddSeaWater()
    {
        // Example: 50 seawater out of a maximum of 100 gives 0.5, which sets the plane height to
        // 9. Below 0.1 seawater the plane is hidden.
        waterValue = M_WaterDistriller.SeawaterAmount / M_WaterDistriller.MaxSeaWater;
        float PlaneScale = waterValue * 18f;
        WaterPlane.localPosition = new Vector3(0, PlaneScale, 0);
        WaterPlane.gameObject.SetActive(M_WaterDistriller.SeawaterAmount < 0.1f ? false : true);
        GetComponent<Interaction>().RefreshDisplay();
    }
    public void SetRockingRodState(bool isWorking)
    {
        M_WaterDistriller.ChangeRockingRodState(isWorking);
    }
    public void OnSetRockingRodState(bool _isWorking)
    {
        isWorking = _isWorking;
        if (isWorking)
        {
            RockingRod.Play("RockingRodClip");
            WaterDrop.Play();
            RockingRodAudio.Play();
        }
        else
        {
            RockingRod.Stop();
            WaterDrop.Stop();
            RockingRodAudio.Stop();
            RockingRod.transform.localEulerAngles = Vector3.zero;
        }
        // Resetting the timer means the first batch after any state change comes a full 2 seconds
        // later.
        OneRoundTimer = 0f;
    }
}
