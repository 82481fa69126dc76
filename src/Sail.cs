/*
 * Drives a networked boat sail that the boat's input owner raises, lowers and turns, and that
 * pushes the boat according to its angle to the wind. A toggle press goes through LiftingSail to
 * an RPC on the state authority, which sets the networked IsOn; the change then runs IsOnChanged
 * on every peer to play animation, sound and shader changes. While IsOn is set, Update on the
 * owner turns the sail within ±MaxRotationAngle, broadcasts its rotation, and caches tempForce
 * from the wind angle. On forward ticks FixedUpdateNetwork sends that force to all peers, where
 * the boat's state authority applies it and each peer sets the sail's wind shader and waving
 * volume.
 */
using UnityEngine;
using Fusion;

public class Sail : NetworkBehaviour
{
    [Header("经常需要调整的参数")]
    [Tooltip("最大旋转角")]
    public float MaxRotationAngle;
    [Tooltip("船帆旋转速度")]
    public float RotateSpeed;

    [Tooltip("船帆鼓动的最大值")]
    public float MaxWaveValue;
    [Tooltip("船帆鼓动的最小值,目前角度计算得出的最小值是-1")]
    public float MinWaveValue;

    [Tooltip("船帆与风向角度为正值时候乘的系数,因为计算角度得出的值最大是1")]
    public float WaveRadio;
    [Tooltip("力最小值时候的动力系数")]
    public float MinForceRadio = 0.05f;
    [Tooltip("增加力的系数")]
    public float ForceRadio = 1000f;
    [Space(25)]
    [Header("其他")]
    public Boat M_Boat;

    public Transform ForwardObj;
    public Transform SailObj;

    public AudioSource M_AudioSource;
    public AudioSource M_SailWavingSource;
    public AudioClip RiseClip;
    public AudioClip DownClip;
    public MeshRenderer SailMeshRenderer;

    public Animation SailAnimation;
    [HideInInspector]
    public float RealRotateSpeed;
    [HideInInspector]
    public float angle;
    float tempForce;
    float tempValue;

    [Networked(OnChanged = nameof(IsOnChanged))]
    bool IsOn { get; set; }
    private InputManager inputManager;

    void Awake()
    {
        // The sail model is kept hidden until Spawned reactivates it.
        SailObj.gameObject.SetActive(false);
        inputManager = InputManager.Instance;
    }
    public override void Spawned()
    {
        SailObj.gameObject.SetActive(true);
        if (Object.HasStateAuthority)
        {
            // Only the state authority may write the networked flag, so the sail starts with IsOn
            // false there and other peers receive it.
            IsOn = false;
        }
        // Scale and shader value are reset to what IsOnChanged sets for IsOn false.
        SailObj.localScale =new Vector3( SailObj.localScale.x, 1, SailObj.localScale.z);
        SailMeshRenderer.materials[1].SetFloat("_AnimationGlobal", 0); 
    }
    public override void FixedUpdateNetwork()
    {
        // Runner.IsForward restricts this to forward ticks, so resimulated ticks do not send the
        // force RPC again.
        if (IsOn && M_Boat.HasInputAuthority && Runner.IsForward)
        {
            AddForce(tempForce * ForceRadio);
        }
    }
    void Update()
    {
        // Frames where the behaviour has no network object are skipped, since later steps use
        // Runner and RPCs.
        if (!Object) return;
        if (!M_Boat.HasInputAuthority)
            return;
        if (Global.code.uiInventory.gameObject.activeSelf)
            return;
        if (Global.code.OnGUI)
            return;
        // One press toggles: a raised sail is lowered and a lowered one raised.
        if (inputManager.BoatSailControlPressed)
        {
            if (IsOn)
            {
                LiftingSail(false);
            }
            else
            {
                LiftingSail(true);
            }
        }

        if (IsOn)
        {
            if (inputManager.BoatSailRotateLeftHold)
            {
                RotateSail(-1);
                if (!M_AudioSource.isPlaying)
                {
                    M_AudioSource.Play();
                }
            }
            else if (inputManager.BoatSailRotateRightHold)
            {
                RotateSail(1);
                if (!M_AudioSource.isPlaying)
                {
                    M_AudioSource.Play();
                }
            }
            else
            {
                RotateSail(0);
                if (M_AudioSource.isPlaying)
                {
                    M_AudioSource.Stop();
                }
            }
        }
        else
        {
            RotateSail(0);
            if (M_AudioSource.isPlaying)
            {
                M_AudioSource.Stop();
            }
        }
        // RealRotateSpeed is added once per frame, without scaling by frame time.
        SailObj.localEulerAngles += new Vector3(0, RealRotateSpeed, 0);
        // localEulerAngles.y comes back in 0..360, so CheckAngle makes it signed before clamping,
        // e.g. 350 becomes -10 and is compared with -MaxRotationAngle.
        if (CheckAngle(SailObj.localEulerAngles.y) < -MaxRotationAngle)
        {
            SailObj.localEulerAngles = new Vector3(SailObj.localEulerAngles.x, -MaxRotationAngle, SailObj.localEulerAngles.z);
        }
        else if (CheckAngle(SailObj.localEulerAngles.y) > MaxRotationAngle)
        {
            SailObj.localEulerAngles = new Vector3(SailObj.localEulerAngles.x, MaxRotationAngle, SailObj.localEulerAngles.z);
        }
        // The clamped world rotation is sent to all peers every frame.
        ChangeRotation(SailObj.rotation);
        // Both directions are flattened onto the horizontal plane, so only heading counts;
        // Vector3.Angle returns 0..180.
        angle = Vector3.Angle(Vector3.ProjectOnPlane(SailObj.forward, Vector3.up), Vector3.ProjectOnPlane(WorldScene.code.Wind.forward, Vector3.up));
        // GetForceAngle maps 0° to 1, 90° to 0 and 180° to -1; e.g. 45° gives 0.5 and is kept,
        // while 120° gives -0.33 and falls back to MinForceRadio.
        if (GetForceAngle(angle) >= 0)
        {
            tempForce = GetForceAngle(angle);
            tempForce = Mathf.Clamp(tempForce, MinForceRadio, 2);          
        }
        else
        {
            tempForce = MinForceRadio;            
        }
    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_LiftingSail(bool Value)
    {
        // Runs on the state authority; the replicated change triggers IsOnChanged on each peer.
        IsOn = Value;
    }
    public void LiftingSail(bool Up) {  //我们假定只有主人才能这样操作船帆
        // No RPC is sent when the sail is already in the requested state.
        if (Up == this.IsOn) return;
         RPC_LiftingSail( Up); 
    }
    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    public void RPC_AddForce(float Value)
    {
        // Only the boat's state authority passes the force on; other peers use the value for
        // visuals alone.
        if (M_Boat.Object.HasStateAuthority)
        {
            M_Boat.RPC_ShipUtilitiesAddForce(Value);
        }
        if (Value >= 0)
        {
            // Dividing by ForceRadio recovers tempForce, e.g. 0.5 with WaveRadio 2 gives 1, then
            // clamped to MaxWaveValue.
            tempValue = Mathf.Clamp(WaveRadio * Value / ForceRadio, MinWaveValue, MaxWaveValue);
        }
        else
        {
            tempValue = Mathf.Clamp(Value / ForceRadio, MinWaveValue, MaxWaveValue);
        }
        // The same clamped value drives both the shader's wind strength and the waving sound's
        // volume.
        SailMeshRenderer.materials[1].SetFloat("_Windstrength", tempValue);
        M_SailWavingSource.volume = tempValue;
    }
    
    private void AddForce(float force)
    {
        RPC_AddForce(force);
    }

    public void RotateSail(int index)
    {
        // Only -1, 0 and 1 are handled; any other index keeps the previous speed.
        if (index == -1)
        {
            RealRotateSpeed = -RotateSpeed;
        }
        else if (index == 0)
        {
            RealRotateSpeed = 0;
        }
        else if (index == 1)
        {
            RealRotateSpeed = RotateSpeed;
        }
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.All)]
    public void RPC_ChangeRotation(PlayerRef playerRef,Quaternion quaternion)
    {
        // The sender skips its own message because its Update already set the rotation locally.
        if(playerRef != Runner.LocalPlayer){
            SailObj.rotation = quaternion;
        }

    }
    private void ChangeRotation(Quaternion quaternion){
        RPC_ChangeRotation(Runner.LocalPlayer,quaternion);
    }

    static void IsOnChanged(Changed<Sail> changed)
    {
        // IsOn true plays "SailDown", sets the shader animation to 1 and starts the waving loop;
        // false plays "SailUp", sets it to 0 and stops the loop.
        if (changed.Behaviour.IsOn)
        {
            changed.Behaviour.SailAnimation.Play("SailDown");
            changed.Behaviour.SailMeshRenderer.materials[1].SetFloat("_AnimationGlobal", 1);

            RM.code.PlayOneShot(changed.Behaviour.DownClip);
            changed.Behaviour.M_SailWavingSource.Play();
        }
        else
        {
            changed.Behaviour.SailAnimation.Play("SailUp");
            changed.Behaviour.SailMeshRenderer.materials[1].SetFloat("_AnimationGlobal", 0);
            RM.code.PlayOneShot(changed.Behaviour.RiseClip);
            changed.Behaviour.M_SailWavingSource.Stop();
        }
    }

    public float GetForceAngle(float _angle)
    {
        return (90 - _angle) / 90;
    }

    public float CheckAngle(float value)
    {
        // Maps 0..360 to a signed angle: 10 gives 10, 350 gives -10, 180 stays 180.
        float angle = value - 180;
        if (angle > 0)
        {
            return angle - 180;
        }
        return angle + 180;
    }
}
