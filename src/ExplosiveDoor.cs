/*
 * Networked door that is blown open with dynamite. InstallExplosives consumes one
 * ChemicalSubstance item and asks the state authority to set HasDynamite. Each peer then shows the
 * dynamite and schedules Explode after ExplodeTime seconds; Explode shatters GoodModel through the
 * Exploder singleton and reveals the broken model and effect. Meanwhile Update flips IsShoot at a
 * shrinking interval, and each flip replays the warning light and sound.
 */
using Exploder.Utils;
using UnityEngine;
using UnityEngine.Scripting;
using Fusion;

public class ExplosiveDoor : NetworkBehaviour
{
    public GameObject Dynamite;
    public GameObject GoodModel;
    public GameObject ExploreEffect;
    public GameObject BrokenModel;
    public Interaction M_Interaction;
    public float ExplodeTime;
    public Animation Light;
    public AudioSource DynamiteAudio;
    public AudioClip audioClip;
    
    [Networked(OnChanged = nameof(OnHasDynamiteChanged))]
    public bool HasDynamite { get; set; }
    [Networked(OnChanged = nameof(OnIsShootChanged))]
    public bool IsShoot { get; set; }

    public float gargeTime;
    public float timer;

    void Awake()
    {
        Dynamite.SetActive(false);
        BrokenModel.SetActive(false);
    }
    
    public override void Spawned()
    {
        base.Spawned();
    }

    public void Update()
    {
        // Skips all work until a network object is attached, since HasDynamite and IsShoot are
        // networked.
        if (!Object)
        {
            return;
        }
        
        if (HasDynamite && GoodModel.activeSelf)
        {
            // The interval shrinks by 0.7 per second and stays between 0.3 and 5. Starting at 3,
            // it is 1.6 after two seconds and reaches the floor after about 3.9 seconds.
            gargeTime -= 0.7f* Time.deltaTime;
            gargeTime = Mathf.Clamp(gargeTime, 0.3f,5f);
            
            timer += Time.deltaTime;
            if (timer >= gargeTime)
            {
                // Toggling the flag, rather than setting it to true, guarantees a change, so
                // OnIsShootChanged fires on every tick.
                IsShoot = !IsShoot;
                timer = 0;
            } 
        }
    }

    void Explode()
    {
        Exploder.ExploderObject _explode = ExploderSingleton.Instance;
        _explode.transform.position = transform.position;
        _explode.ExplodeObject(GoodModel.gameObject);
        ExploreEffect.SetActive(true);
        BrokenModel.SetActive(true);
        Dynamite.SetActive(false);
    }

    public void InstallExplosives()
    {
        if(HasDynamite)
            return;
        
        if(!Global.code.Player.GetItemByID(RM.code.ChemicalSubstance.ItemID))
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.NoDynamiteHint.GetLocalizedString(), Color.red, -99);
            return;
        }
        
        Global.code.Player.ConsumeItem(RM.code.ChemicalSubstance.ItemID,1);
        RPC_ChangeState(true);
    }
    
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_ChangeState(bool Value)
    {
        HasDynamite = Value;
        timer = 0;
        gargeTime = ExplodeTime;
        // Resets the countdown so the ticking restarts from ExplodeTime; the toggle also fires
        // OnIsShootChanged once right away.
        IsShoot = !IsShoot;
    }
    
    [Preserve]
    static void OnHasDynamiteChanged(Changed<ExplosiveDoor> changed)
    {
        if (!changed.Behaviour.Object)
        {
            return;
        }
        changed.Behaviour.M_Interaction.RefreshDisplay();
        if (changed.Behaviour.HasDynamite)
        {
            changed.Behaviour.Dynamite.SetActive(true);
            changed.Behaviour.Invoke(nameof(Explode), changed.Behaviour.ExplodeTime);
        }
    }
    
    [Preserve]
    static void OnIsShootChanged(Changed<ExplosiveDoor> changed)
    {
        changed.Behaviour.Light.Play();
        changed.Behaviour.DynamiteAudio.PlayOneShot(changed.Behaviour.audioClip);
    }
}
