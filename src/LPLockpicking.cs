/*
 * Runs a lockpicking minigame. The pointer's horizontal position sets the pick angle, and holding
 * the left button turns the cylinder up to a limit that depends on how close the pick is to a
 * random sweet spot. Activate chooses a difficulty profile, checks whether the player owns a
 * lockpick and rolls the sweet spot. Update then switches between aiming, where the pick follows
 * the pointer and the limit is recomputed, and turning. Time held at the limit breaks the pick and
 * consumes one lockpick item. Animation-end callbacks gate input through IsChangingLockpick, and
 * reaching winRotationDegree unlocks the lock and notifies the activator.
 */
using UnityEngine;

public sealed class LPLockpicking : MonoBehaviour
{
    /// <summary>
    /// Indexed by the integer value of LockDifficulty; an index outside the array leaves the
    /// current profile unchanged.
    /// </summary>
    [SerializeField] private LockDifficultyProfile[] lockDifficultyProfiles = new LockDifficultyProfile[4];

    /// <summary>
    /// Set by Activate when it is given a source, and receives the delayed Win and DeactivateObject
    /// calls; when it is null at Start, the game activates itself on Easy.
    /// </summary>
    internal LPLockActivator activator;

    private LockDifficultyProfile _currentDifficultyProfile;

    [Tooltip("How fast the cylinder rotates")] [SerializeField]
    private float rotateSpeed = 10.0f;

    [SerializeField] private RectTransform cylinder;
    internal float cylinderSize;

    [SerializeField] private RectTransform lockpickRoot;
    [SerializeField] private RectTransform imgLockpick;

    [Tooltip("The sound that plays when we rotate the cylinder")] [SerializeField]
    private AudioClip rotateSound;

    [Tooltip("The sound that plays when we reach a correct spot in one direction")] [SerializeField]
    private AudioClip clickSound;

    [Tooltip("The sound that plays when the sequence resets")] [SerializeField]
    private AudioClip resetSound;

    [Tooltip("The sound that plays when we win the lock game")] [SerializeField]
    private AudioClip winSound;

    [SerializeField] private AudioClip lockpickBreakSound;

    [Tooltip("How much we need to rotate the cylinder in order to win")] [SerializeField]
    private float winRotationDegree = 100.0f;

    /// <summary>
    /// Target pick angle in degrees, an integer from 0 to 179 rolled by Activate.
    /// </summary>
    private float _sweetspotAngle;
    private bool _isRotating;
    private bool _isUnlocked;
    [System.NonSerialized] public bool IsChangingLockpick;
    /// <summary>
    /// How far the cylinder may turn at the current pick angle: winRotationDegree inside the sweet
    /// spot, 0 beyond the extended range.
    /// </summary>
    private float _cylinderMaxRotationDegree;
    /// <summary>
    /// Seconds the cylinder may sit at its limit before the pick breaks; float.MaxValue inside the
    /// sweet spot, so the pick never breaks there.
    /// </summary>
    private float _timeToBreakLockpick;
    private AudioSource _audioSource;
    private Animator _animator;
    /// <summary>
    /// Seconds spent at the limit while turning; reset when the cylinder is below the limit, when
    /// it is released, on enable and after a break.
    /// </summary>
    private float _cylinderRotatedTimeAfterInMaxDegree;

    [Tooltip("How long to wait before deactivating the lock object when we exit the game, either after winning/losing")] [SerializeField]
    private float deactivateDelay = 1.0f;

    [SerializeField] private Item lockpick;
    [SerializeField] private GameObject noLockpickHint;
    private bool _hasLockpick;

    private void SetParametersByDifficulty(LockDifficulty difficulty)
    {
        var difficultyIndex = (int)difficulty;

        if (!lockDifficultyProfiles.IsIndexValid(difficultyIndex))
        {
            return;
        }

        _currentDifficultyProfile = lockDifficultyProfiles[difficultyIndex];
    }

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
        _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Re-enabling through Activate starts a fresh attempt, so a previous win no longer stops
        // Update.
        _isUnlocked = false;
        _cylinderRotatedTimeAfterInMaxDegree = 0;
    }

    private void Start()
    {
        if (activator == null)
        {
            Activate(null, LockDifficulty.Easy);
        }

        // Hides the hint that the HasLockpick setter in Activate may have just shown;
        // OnActivateAnimationEnd shows it again when no lockpick is held.
        noLockpickHint.SetActive(false);
    }

    private void CalculateCylinderMaxRotationDegreeAndTimeToBreakLockpick()
    {
        var sweetspotRange = _currentDifficultyProfile.sweetspotRange;
        var extendedSweetspotRange = _currentDifficultyProfile.sweetspotExtendRange;

        // The distance between pick and sweet spot selects one of three bands. Example with
        // sweetspotRange 10, sweetspotExtendRange 30 and winRotationDegree 100: a pick 20° away
        // gives z = 10 over an extendRange of 20, so percent is 0.5, the limit is 50° and the
        // break time is halfway between min and max (2 s for 1 and 3).
        if (Mathf.Abs(_sweetspotAngle - lockpickRoot.eulerAngles.z) < sweetspotRange)
        {
            _cylinderMaxRotationDegree = winRotationDegree;
            _timeToBreakLockpick = float.MaxValue;
        }
        else if (Mathf.Abs(_sweetspotAngle - lockpickRoot.eulerAngles.z) < extendedSweetspotRange)
        {
            var z = Mathf.Abs(_sweetspotAngle - lockpickRoot.eulerAngles.z) - sweetspotRange;
            var extendRange = extendedSweetspotRange - sweetspotRange;
            var percent = z / extendRange;
            _cylinderMaxRotationDegree = winRotationDegree * (1 - percent);
            _timeToBreakLockpick =
                _currentDifficultyProfile.lockpickMinTimeToBreak +
                (_currentDifficultyProfile.lockpickMaxTimeToBreak - _currentDifficultyProfile.lockpickMinTimeToBreak) *
                (1 - percent);
        }
        else
        {
            // Beyond the extended range the cylinder cannot turn, and the pick breaks after the
            // shortest time.
            _cylinderMaxRotationDegree = 0.0f;
            _timeToBreakLockpick = _currentDifficultyProfile.lockpickMinTimeToBreak;
        }
    }

    private void Update()
    {
        // After a win nothing responds until OnEnable clears the flag.
        if (_isUnlocked)
        {
            return;
        }

        {
            // Input is ignored without a lockpick and while the new-pick animation keeps
            // IsChangingLockpick set.
            if (!HasLockpick)
            {
                return;
            }
            
            if (IsChangingLockpick)
            {
                return;
            }

            // Holding the left button (or the right trigger) turns the cylinder.
            _isRotating = InputManager.IsHoldingMouseLeft();

            // Aiming happens only while the cylinder is released, so the limit stays fixed for the
            // whole turn.
            if (!_isRotating && lockpickRoot && cylinder)
            {
                var mousePosition = new Vector3();
                if (InputManager.Instance.PlayerInput.currentControlScheme == InputManager.Instance.KeyboardAndMouseScheme)
                {
                    // Screen x is clamped to 1–99% of the width and scaled to degrees: mid-screen
                    // gives 90°, the edges give 1.8° and 178.2°.
                    mousePosition = Vector3.forward * (180 * Mathf.Clamp(Input.mousePosition.x / Screen.width, 0.01f, 0.99f));
                }
                else if (InputManager.Instance.PlayerInput.currentControlScheme == InputManager.Instance.GamepadScheme)
                {
                    // Gamepad aiming feeds the virtual mouse cursor's x through the same mapping.
                    mousePosition = Vector3.forward * (180 * Mathf.Clamp(InputManager.Instance.GamepadVirtualMouseController.VirtualMouse.position.ReadValue().x / Screen.width, 0.01f, 0.99f));
                }

                // Under any other control scheme the vector stays zero, so the pick points at 0°.
                mousePosition = Vector3.forward * Mathf.Clamp(mousePosition.z, 0, 180);
                
                lockpickRoot.eulerAngles = mousePosition;
                CalculateCylinderMaxRotationDegreeAndTimeToBreakLockpick();
            }

            if (_isRotating)
            {
                // At or past the limit, the cylinder is snapped back to it, the pick image jitters
                // by an integer offset from -3 to 2 on each axis, and time at the limit counts
                // toward a break.
                if (cylinder.eulerAngles.z >= _cylinderMaxRotationDegree)
                {
                    var angle = cylinder.eulerAngles;
                    angle = new Vector3(angle.x, angle.y, _cylinderMaxRotationDegree);
                    cylinder.eulerAngles = angle;
                    imgLockpick.localPosition = new Vector3(Random.Range(-3, 3), Random.Range(-3, 3), 0);

                    // Switches the source to the click clip once; a new one-shot starts only when
                    // the source reports nothing playing, so the click does not restart every
                    // frame.
                    if (_audioSource.clip != clickSound)
                    {
                        _audioSource.Stop();
                        _audioSource.clip = clickSound;
                    }
                    if (!_audioSource.isPlaying)
                    {
                        _audioSource.PlayOneShot(clickSound);
                    }

                    _cylinderRotatedTimeAfterInMaxDegree += Time.deltaTime;
                    CalculateLockpickBreak();
                }
                else
                {
                    _cylinderRotatedTimeAfterInMaxDegree = 0;
                }

                // Turns at rotateSpeed degrees per second; if this passes the limit, the snap
                // above pulls the cylinder back on the next frame.
                cylinder.Rotate(Vector3.forward * (rotateSpeed * Time.deltaTime), Space.World);

                if (_cylinderMaxRotationDegree > 0)
                {
                    if (!_audioSource.isPlaying)
                    {
                        _audioSource.PlayOneShot(rotateSound);
                    }

                    // Win is checked after this frame's turn; setting _isUnlocked stops Update
                    // from the next frame on.
                    if (cylinder.eulerAngles.z >= winRotationDegree)
                    {
                        _isUnlocked = true;

                        if (_animator)
                        {
                            _animator.Play("Win");
                        }

                        if (activator)
                        {
                            // Win on the activator runs deactivateDelay seconds later through
                            // MonoBehaviour.Invoke.
                            activator.Invoke(nameof(LPLockActivator.Win), deactivateDelay);
                        }

                        if (winSound && _audioSource)
                        {
                            _audioSource.Stop();
                            _audioSource.PlayOneShot(winSound);
                        }

                        if (UnityEngine.EventSystems.EventSystem.current)
                        {
                            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                        }
                    }
                }
                else
                {
                    // With a zero limit, the cylinder eases back toward 0° each frame and the rest
                    // of the frame is skipped.
                    cylinder.eulerAngles = Vector3.Slerp(cylinder.eulerAngles, Vector3.zero, Time.deltaTime * 10f);

                    return;
                }
            }
            else
            {
                // Released: the timer resets, the cylinder eases back to 0°, the pick image
                // recentres and the sound stops.
                _cylinderRotatedTimeAfterInMaxDegree = 0;
                cylinder.eulerAngles = Vector3.Slerp(cylinder.eulerAngles, Vector3.zero, Time.deltaTime * 10f);
                imgLockpick.localPosition = Vector3.zero;
                _audioSource.Stop();
            }
        }
    }

    /// <summary>
    /// Breaks the pick once time at the limit reaches _timeToBreakLockpick. It does nothing while a
    /// new pick is being fitted, when there is no pick, or while the LockBreak state is already
    /// playing on layer 0.
    /// </summary>
    private void CalculateLockpickBreak()
    {
        if (_cylinderRotatedTimeAfterInMaxDegree < _timeToBreakLockpick)
        {
            return;
        }

        if (IsChangingLockpick)
        {
            return;
        }
        
        if (!HasLockpick)
        {
            return;
        }

        if (_animator)
        {
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("LockBreak"))
            {
                return;
            }
        }

        // Resetting first means the next break needs a full new wait.
        _cylinderRotatedTimeAfterInMaxDegree = 0;
        if (lockpickBreakSound)
        {
            _audioSource.Stop();
            _audioSource.PlayOneShot(lockpickBreakSound);
        }

        if (_animator)
        {
            _animator.Play("LockBreak");
        }

        // Consumes one lockpick item, then re-reads the stock; when none remain, the HasLockpick
        // setter hides the pick and shows the hint.
        Global.code.Player.ConsumeItem(lockpick.ItemID, 1);
        HasLockpick = Global.code.Player.GetItemAmountByID(lockpick.ItemID) > 0;
    }

    /// <summary>
    /// Must run before play, since it chooses the profile that
    /// CalculateCylinderMaxRotationDegreeAndTimeToBreakLockpick reads.
    /// </summary>
    public void Activate(LPLockActivator activatorSource, LockDifficulty difficulty = LockDifficulty.Easy)
    {
        SetParametersByDifficulty(difficulty);
        HasLockpick = Global.code.Player.GetItemAmountByID(lockpick.ItemID) > 0;
        gameObject.SetActive(true);

        if (_animator)
        {
            _animator.Play("Activate");
        }

        // A null source keeps the previous activator.
        if (activatorSource)
        {
            activator = activatorSource;
        }

        // Integer Random.Range excludes the upper bound, giving 0–179°.
        _sweetspotAngle = Random.Range(0, 180);
    }

    public void Deactivate()
    {
        if (_animator)
        {
            _animator.Play("Deactivate");
        }

        if (activator)
        {
            // DeactivateObject on the activator runs deactivateDelay seconds after the Deactivate
            // animation starts.
            activator.Invoke(nameof(LPLockActivator.DeactivateObject), deactivateDelay);
        }
    }

    /// <summary>
    /// Setting false shows the no-lockpick hint and hides the pick; setting true does the reverse.
    /// </summary>
    private bool HasLockpick
    {
        get => _hasLockpick;
        set
        {
            _hasLockpick = value;
            noLockpickHint.SetActive(!value);
            lockpickRoot.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// With a lockpick, plays LockNewLockpick and sets IsChangingLockpick, which blocks input until
    /// OnLockNewLockpickAnimationEnd clears it; without one, shows the hint instead.
    /// </summary>
    public void OnActivateAnimationEnd()
    {
        if (!HasLockpick)
        {
            noLockpickHint.SetActive(true);
            return;
        }
        
        if (_animator)
        {
            _animator.Play("LockNewLockpick");
        }
        IsChangingLockpick = true;
    }

    /// <summary>
    /// Same hand-off after a break; if the last pick was consumed, the flag stays false and the
    /// setter has already shown the hint.
    /// </summary>
    public void OnLockBreakAnimationEnd()
    {
        if (!HasLockpick)
        {
            return;
        }
        
        if (_animator)
        {
            _animator.Play("LockNewLockpick");
        }
        IsChangingLockpick = true;
    }

    public void OnLockNewLockpickAnimationEnd()
    {
        IsChangingLockpick = false;
    }
}
