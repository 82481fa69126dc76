/*
 * Gates an interaction behind a lockpicking interface. While locked, Interact takes a shared lock
 * interface from Global.code.LockObjects by index and activates it with this component and the
 * difficulty; once unlocked, Interact only fires winEvents. Win opens the lock, fires winEvents
 * and hides that interface, while Lose only fires loseEvents.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

/// <summary>
/// Attach to a gameobject if you want to lock nearby gameobject that won't work anymore once locked and to stuff when unlock
/// </summary>
public sealed class LPLockActivator : MonoBehaviour, IInteractable
{
    [SerializeField] [Tooltip("Index of the lock interface in Global Canvas to use.")]
    private int lockInterfaceIndex;
    
    public LockDifficulty lockDifficulty;

    public bool isUnlocked;
    
    [SerializeField]
    [Tooltip("The initial locked state of the lock. True = locked, false = unlocked")]
    private bool isLockedInitially = true;

    private LPLockpicking _lockObject;
    

    [Tooltip("A list of actions that will be triggered when we successfully unlock the lock ")]
    public UnityEvent winEvents;

    [Tooltip("A list of actions that will be triggered when we fail unlocking the lock ")]
    public UnityEvent loseEvents;

    #region IInteractable standard

    public PlayerRef? CurrentInteractingPlayerConnectionID { get; set; }
    #endregion
    
    

    private void Awake()
    {
        CurrentInteractingPlayerConnectionID = null;
    }

    private void Start()
    {
        // Start overwrites any inspector value of isUnlocked, so set the starting state through
        // isLockedInitially.
        isUnlocked = !isLockedInitially;
    }

    public void Win()
    {
        // Set before the events fire, so listeners that read isUnlocked already see the lock as
        // open.
        isUnlocked = true;
        winEvents.Invoke();
        DeactivateObject();
    }

    public void Lose()
    {
        loseEvents.Invoke();
    }

    public void Interact()
    {
        if (!isUnlocked)
        {
            // An out-of-range lockInterfaceIndex makes interacting with a locked lock do nothing.
            if (Global.code.LockObjects.IsIndexValid(lockInterfaceIndex))
            {
                _lockObject = Global.code.LockObjects[lockInterfaceIndex];
                _lockObject.Activate(this, lockDifficulty);
                ES3Internal.ES3ReferenceMgrBase.Current.Get(transform);
            }
        }
        else
        {
            winEvents.Invoke();
        }
    }

    public void DeactivateObject()
    {
        // _lockObject is only assigned in Interact, so it stays null if Win runs before any
        // interface was opened.
        if(_lockObject != null)
            _lockObject.gameObject.SetActive(false);
        ES3Internal.ES3ReferenceMgrBase.Current.Get(transform);
    }
}
