/*
 * Holds the settings and references for a boat engine: force target, flywheels, power, fuel
 * limits, tank, indicator and sounds. AddFuel checks the player's inventory for a fuel bottle and
 * shows a hint if none is held. It stops when IsFull reports true, and otherwise plays a sound and
 * consumes one bottle. The fuel and engine change handlers refresh the Interaction display.
 */
using System.Collections.Generic;
using UnityEngine;

public class Engine : MonoBehaviour
{
    [SerializeField] private Interaction interaction;

    public Rigidbody ForceObj;
    public List<Transform> FlyWheels = new List<Transform>();
    public float EnginePower;
    public GameObject OnEffect;
    public Transform Propeller;
    public Transform ActuatingLever;
    public float MaxFualAmount;
    public float ConsumeFuelAmount;

    public Tank CurTank;
    
    public ObjectIndicator M_ObjectIndicator;

    public AudioClip SndActuatingLever, SndStart;
    public AudioSource EngineAudio;

    void DetectionLogic()
    {
    }

    public void ToggleEngine()
    {
    }

    public void SwitchState(bool _isOn)
    {
    }

    public void AddFuel()
    {
        if (Global.code.Player.GetItemAmountByID(RM.code.bottleOfFuel.ItemID) <= 0)
        {
            // The hint joins the localized missing-item text with the fuel bottle's display name.
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.bottleOfFuel.DisplayName, Color.red, -99);
            return;
        }
        // The full check comes after the inventory check, so a player without fuel sees the hint
        // even when the engine is full.
        if (IsFull())
        {
            return;
        }
        RM.code.PlayOneShot(Global.code.Player.sndAddFood, Random.Range(0.9f, 1.1f));
        Global.code.Player.ConsumeItem(RM.code.bottleOfFuel.ItemID);
    }
    public bool ConsumeFuel(float amount)
    {
        return false;
    }
    public bool IsFull()
    {
        return false;
    }
    void FuelAmountChanged()
    {
        interaction.RefreshDisplay();
    }

    void EngineOnChanged()
    {
        interaction.RefreshDisplay();
    }

    void SwitchOnChanged()
    {

    }
    public void Update()
    {
    }

    private Tank GetTank()
    {
        return null;
    }

    private MainConsole GetMainConsole()
    {
        return null;
    }
}
