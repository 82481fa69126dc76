/*
 * Drives a networked console switch whose IsWorking state lives on the state authority and starts
 * from the serialized _IsWorking value. Any peer calls ToggleLights, which, if the optional
 * precondition is met, asks the authority through RPC_ChangeState to store the opposite of the
 * state it currently sees. Every peer then reacts in OnIsWorkingChanged by refreshing the display,
 * playing the switch animation and sound, and showing or hiding ToggleGroup.
 */
using Fusion;
using UnityEngine;
public class MainConsole : NetworkBehaviour
{
    public QuestProgressCondition M_Precondition;
    [HideInInspector] public QuestProgressCondition Condition;

    public bool IsEngineSwitch;
    public GameObject ToggleGroup;
    public AudioClip SwitchClip;
    public Animation Switch;
    public Interaction M_Interaction;

    [Networked(OnChanged = nameof(OnIsWorkingChanged), Default = nameof(_IsWorking))]
    public bool IsWorking { get; set; }
    [SerializeField] bool _IsWorking;
    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            IsWorking = _IsWorking;
        }
        // Every peer looks up the condition, but only the authority writes it.
        Condition = GetComponent<QuestProgressCondition>();
    }

    public void ToggleEngine()
    {
    }

    public void ToggleLights()
    {
        // Toggling is allowed when no precondition is assigned; an assigned one must report IsOK.
        if(M_Precondition && !M_Precondition.IsOK) { return; }

        // The value sent comes from this peer's copy of IsWorking, so two peers toggling together
        // can send the same value and the state changes only once.
        RPC_ChangeState(!IsWorking);
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority, Channel = RpcChannel.Reliable)]
    public void RPC_ChangeState(bool Value)
    {
        IsWorking = Value;
    }


    [UnityEngine.Scripting.Preserve]
    static void OnIsWorkingChanged(Changed<MainConsole> changed)
    {
        changed.Behaviour.M_Interaction.RefreshDisplay();

        if (changed.Behaviour.IsWorking)
        {
            changed.Behaviour.Switch.Play("SwitchOn");

            // Only the authority sets Condition.IsOK, so the quest condition has a single writer.
            if (changed.Behaviour.Object.HasStateAuthority)
            {
                if(changed.Behaviour.Condition){
                    changed.Behaviour.Condition.IsOK = true;
                }
            }

            changed.Behaviour.ToggleGroup.SetActive(true);
        }
        else
        {
            changed.Behaviour.Switch.Play("SwitchOff");

            if (changed.Behaviour.Object.HasStateAuthority)
            {
                if(changed.Behaviour.Condition){
                    changed.Behaviour.Condition.IsOK = false;
                }
            }

            changed.Behaviour.ToggleGroup.SetActive(false);
        }
            
        PlayAudioAtPos.PlayClipAt(changed.Behaviour.SwitchClip, changed.Behaviour.transform.position, 1f, Random.Range(0.8f, 1.2f), 5f, 50f,2f);
    }

    void OnEnginesOnChanged()
    {
        GetComponent<Interaction>().RefreshDisplay();
    }
    void OnLightsOnChanged()
    {
        GetComponent<Interaction>().RefreshDisplay();
    }
}
