/*
 * Pumps air into a station while the local player who controls it keeps the pump running. Every
 * two seconds of frame time adds AirAmountOnce through the station. State requests go out through
 * the station's ChangeRockingRodState, and OnSetRockingRodState applies a state locally.
 */
using Fusion;
using UnityEngine;

public class AirFillingStationExtractor : MonoBehaviour
{
    public AirFillingStation M_AirFillingStation;
    public int AirAmountOnce;

    public Animation RockingRod;
    public AudioSource RockingRodAudio;

    bool isWorking;
    float OneRoundTimer;
    void Update()
    {
        if (!GlobalDataHelper.IsGlobalDataValid())
            return;

        if (!M_AirFillingStation.Object)
            return;

        // Only the client whose local player equals the station's ControllerID advances the timer,
        // so other clients never add air.
        if (M_AirFillingStation.ControllerID == Mainframe.code.M_GlobalData.Runner.LocalPlayer)
        {
            if (isWorking)
            {
                OneRoundTimer += Time.deltaTime;

                // The timer is reset to zero rather than reduced by two, so any overshoot is
                // dropped. At 60 fps that is roughly 120 frames per add.
                if (OneRoundTimer >= 2)
                {
                    OneRoundTimer = 0;
                    AddAir();
                }

                // isWorking stays true until OnSetRockingRodState runs, so this stop request
                // repeats every frame until the new state arrives.
                if (Global.code.Player.FocusedInteraction == null || (Global.code.Player.FocusedInteraction && Global.code.Player.FocusedInteraction.root != transform))
                {
                    SetRockingRodState(false);
                }
            }
        }
    }

    public void AddAir()
    {
        M_AirFillingStation.FillingAirTank(AirAmountOnce);
    }

    public void SetRockingRodState(bool isWorking)
    {
        M_AirFillingStation.ChangeRockingRodState(isWorking);
    }

    public void OnSetRockingRodState(bool _isWorking)
    {
        isWorking = _isWorking;

        if (isWorking)
        {
            RockingRod.Play("AirFillingStationClip");
            RockingRodAudio.Play();
        }
        else
        {
            RockingRod.Stop();
            RockingRodAudio.Stop();
            RockingRod.transform.localEulerAngles = new Vector3(0, 90, -55);
        }
        // The timer is cleared on both start and stop, so each working period waits a full two
        // seconds before its first add.
        OneRoundTimer = 0;
    }
}
