/*
 * Drives a fishing rod: a cast launches a physics hook, a timer waits for a bite, and the result
 * from a UI panel decides whether a random loot item goes into the player's storage. ThrowHook
 * starts the cast coroutine, which detaches and throws the hook. Update counts up to hookTime and
 * then calls RetractFishingLine, which opens the panel and clears CanFishHook. ResetHook does
 * nothing until that has happened; it then either awards loot and pulls the hook back, or calls
 * ResetState. ResetState puts the hook back on its parent in its saved pose, and LateUpdate
 * redraws the line to the hook every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class FishingRod : MonoBehaviour
{
    [Header("FishingRod")]
    public WeaponBehavior MyControl;
    public bool IsFishing;
    [Header("Rope")]
    public LineRenderer FishLine;
    public Transform ShootPos;
    public Transform StayPoint;
    public Transform Hook;
    public float Force;
    [Header("Sound")]
    public AudioClip ThrowSound;
    public AudioClip PullSound;
    public AudioClip ReturnSound;
    public AudioSource HookSound;

    private Hook M_Hook;
    private Transform OriParent;
    private float Timer;
    private bool CanFishHook;
    /// <summary>
    /// Captured in Awake so the hook can be reattached exactly where it started.
    /// </summary>
    private Vector3 HookOriPos, HookOriRotation;
    void Awake()
    {
        M_Hook = Hook.GetComponent<Hook>();
        OriParent = Hook.parent;
        HookOriPos = Hook.localPosition;
        HookOriRotation = Hook.localEulerAngles;
        IsFishing = false;
        CanFishHook = true;
        Timer = 0;
    }

    public void ThrowHook()
    {
        if (IsFishing) return;
        M_Hook.EnableSound = true;
        MyControl.WeaponAnimatorComponent.SetInteger("FishIndex", 1);
        Global.code.Player.CurFishingRod = this;
        // Integer Random.Range excludes its upper bound, so the bite delay is 10 to 19 seconds and
        // indicatorSpeed is 200 to 299.
        hookTime = Random.Range(10, 20);
        indicatorSpeed = Random.Range(200, 300);
        StopCoroutine(StartFishing());
        StartCoroutine(StartFishing());
    }
    IEnumerator StartFishing()
    {
        // IsFishing only becomes true after this delay and the launch, so Update's timer and
        // distance check start once the hook is in flight.
        yield return new WaitForSeconds(0.5f);
        Hook.position = ShootPos.position;
        Hook.SetParent(null);
        // The hook must be non-kinematic for the impulse to move it, and the impulse follows the
        // player's forward direction.
        Hook.GetComponent<Rigidbody>().isKinematic = false;
        Hook.GetComponent<Rigidbody>().AddForce(FPSPlayer.code.transform.forward * Force, ForceMode.Impulse);
        IsFishing = true;
        RM.code.PlayOneShot(ThrowSound);
        Timer = 0;
    }
    public void ResetHook()
    {
        // Returns unless RetractFishingLine has run since the last reset, so at most one catch is
        // resolved per bite.
        if (CanFishHook) return;
        CanFishHook = true;
        HookSound.Stop();
        if (Global.code.uiCombat.IfGetFish() == 0) {
            if (IsFishing)
            {
                Timer = 0;
                MyControl.WeaponAnimatorComponent.SetInteger("FishIndex", 3);
                RM.code.PlayOneShot(PullSound);

                // Picks one Loots entry uniformly; with an empty list the index 0 throws.
                Transform item = Utility.Instantiate(Loots[Random.Range(0, Loots.Count)]);
                item.GetComponent<Item>().Amount = 1;
                Global.code.Player.playerStorage.AddItem(item);

                // SetFalse clears IsFishing after 0.5 s and HideeHook reattaches the hook after
                // 0.4 s, leaving time for the pull animation.
                StopCoroutine(SetFalse());
                StartCoroutine(SetFalse());

                StopCoroutine(HideeHook());
                StartCoroutine(HideeHook());
            }
        }
        else
        {
            Debug.Log("IsFishing " + IsFishing);
            if (IsFishing)
                ResetState(0);
        }
    }
    public void ResetState(int index)
    {
        Timer = 0;
        Hook.SetParent(OriParent);
        Hook.GetComponent<Rigidbody>().isKinematic = true;
        Hook.localPosition = HookOriPos;
        Hook.localEulerAngles = HookOriRotation;
        MyControl.WeaponAnimatorComponent.SetInteger("FishIndex", index);
        RM.code.PlayOneShot(ReturnSound);

        // Unity refuses to start coroutines on an inactive object, and IsFishing is cleared
        // directly below either way.
        if(gameObject.activeSelf)
            StopCoroutine(SetFalse());
        if(gameObject.activeSelf)
            StartCoroutine(SetFalse());

        IsFishing = false;
        CanFishHook = true;
        Global.code.uiCombat.HideFishPenal();
    }
    IEnumerator SetFalse()
    {
        yield return new WaitForSeconds(0.5f);
        IsFishing = false;
    }
    IEnumerator HideeHook()
    {
        yield return new WaitForSeconds(0.4f);
        Hook.SetParent(OriParent);
        Hook.GetComponent<Rigidbody>().isKinematic = true;
        Hook.localPosition = HookOriPos;
        Hook.localEulerAngles = HookOriRotation;
    }
    void Update()
    {
        if (IsFishing)
        {
            Timer += Time.deltaTime;
            // CanFishHook stays false after a bite until a reset, so RetractFishingLine fires once
            // per wait.
            if (Timer >= hookTime && CanFishHook)
            {
                RetractFishingLine();
            }

            // A hook that ends up 13 units from the player, for example, is reset with animator
            // index 0.
            if (Vector3.Distance(Hook.transform.position, FPSPlayer.code.transform.position) > 12) {
                ResetState(0);
            }
        }
    }

    private void LateUpdate()
    {
        FishLine.SetPosition(0, StayPoint.position);
        FishLine.SetPosition(1, Hook.position);

    }
    void RetractFishingLine()
    {
        CanFishHook = false;
        MyControl.WeaponAnimatorComponent.SetInteger("FishIndex", 2);
        
        HookSound.Play();
        Global.code.uiCombat.ShowFishPenal();
    }
    /// <summary>
    /// Pool for a catch; each award instantiates one entry and sets its amount to 1.
    /// </summary>
    public List<Transform> Loots = new List<Transform>();

    public float hookTime;
    public float indicatorSpeed;
}
