/*
 * Turns keyboard, mouse and gamepad state into per-frame flags and axes, which other code reads
 * through the static Instance. Awake claims the singleton and caches the PlayerInput and
 * GamepadVirtualMouseController on the same GameObject. Start, and OnValidate in the editor,
 * resolve each named KeyAction from the keyActions array into its property. Update then recomputes
 * every flag once per frame. Keyboard bindings come from each KeyAction's keyCode, gamepad
 * bindings are fixed controls, and most flags OR the two sources together. Static helpers answer
 * mouse-or-trigger questions for UI pointer events, and instance helpers give a pointer position
 * per control scheme and a sprite for a key prompt.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

using UnityEngine.InputSystem.Controls;

public sealed class InputManager : MonoBehaviour
{

    /// <summary>
    /// The whole left-stick vector is zeroed when its magnitude is below this value, not each axis
    /// on its own. For example, (0.1, 0.15) has a magnitude of about 0.18, which is under 0.2, so
    /// it reads as no input.
    /// </summary>
    [Header("Joystick Settings")]
    [Tooltip("Minimum input amount to ignore (helps with worn-out joysticks that don't return to center).")]
    public float deadZoneLeftJoystick = 0.2f;
    [Tooltip("Minimum input amount to ignore (helps with worn-out joysticks that don't return to center).")]
    public float deadZoneRightJoystick = 0.2f;

    /// <summary>
    /// Each KeyAction property is filled by RefreshKeyActions from the matching name and keeps its
    /// previous value, null at first, when no entry matches. CalculateInputInWorldScene reads
    /// keyCode from these properties directly, so every name it uses needs an entry in keyActions.
    /// </summary>
    public KeyAction MoveForwardKeyAction { get; private set; }
    /// <summary>
    /// Hold flags follow GetKey or isPressed and stay true on every frame the input is down.
    /// Pressed and Press flags follow GetKeyDown or wasPressedThisFrame and are true only on the
    /// first frame. Up flags are true only on the release frame.
    /// </summary>
    public bool ForwardHold { get; private set; }
    public KeyAction MoveBackwardKeyAction { get; private set; }
    public bool BackHold { get; private set; }
    public KeyAction MoveLeftKeyAction { get; private set; }
    public bool LeftHold { get; private set; }
    public KeyAction MoveRightKeyAction { get; private set; }
    public bool RightHold { get; private set; }
    /// <summary>
    /// Keyboard-only digital axes that are always -1, 0 or 1. They are added to the stick value to
    /// form MoveX and MoveY.
    /// </summary>
    private float MoveXButton { get; set; }
    private float MoveYButton { get; set; }
    public KeyAction JumpKeyAction { get; private set; }
    public bool JumpPressed { get; private set; }
    public bool JumpHold { get; private set; }
    public KeyAction CrouchKeyAction { get; private set; }
    public bool CrouchHold { get; private set; }
    public KeyAction SprintKeyAction { get; private set; }
    public bool SprintHold { get; private set; }
    public KeyAction FireKeyAction { get; private set; }
    public bool FirePressed { get; private set; }
    public bool FireHold { get; private set; }
    /// <summary>
    /// Reads only the physical mouse button 0, with no gamepad equivalent.
    /// </summary>
    public bool MouseLeftPressed { get; private set; }
    public KeyAction AimKeyAction { get; private set; }
    public bool ZoomHold { get; private set; }
    public bool ZoomPress { get; private set; }
    public KeyAction ReloadKeyAction { get; private set; }
    public bool ReloadPressed { get; private set; }
    public KeyAction SwitchFireModeKeyAction { get; private set; }
    public bool FireModePressed { get; private set; }
    public KeyAction InteractKeyAction { get; private set; }
    public bool InteractPressed { get; private set; }
    public bool InteractHold { get; private set; }
    public bool InteractUp { get; private set; }
    public KeyAction InteractSecondaryKeyAction { get; private set; }
    public bool InteractSecondaryPressed { get; private set; }
    public bool InteractSecondaryHold { get; private set; }
    public bool InteractSecondaryUp { get; private set; }
    public KeyAction LightKeyAction { get; private set; }
    public bool LightPressed { get; private set; }
    public KeyAction QuickSlot1KeyAction { get; private set; }
    public bool QuickSlot1Press { get; private set; }
    public KeyAction QuickSlot2KeyAction { get; private set; }
    public bool QuickSlot2Press { get; private set; }
    public KeyAction QuickSlot3KeyAction { get; private set; }
    public bool QuickSlot3Press { get; private set; }
    public KeyAction QuickSlot4KeyAction { get; private set; }
    public bool QuickSlot4Press { get; private set; }
    public KeyAction QuickSlot5KeyAction { get; private set; }
    public bool QuickSlot5Press { get; private set; }
    public KeyAction QuickSlot6KeyAction { get; private set; }
    public bool QuickSlot6Press { get; private set; }
    public KeyAction QuickSlot7KeyAction { get; private set; }
    public bool QuickSlot7Press { get; private set; }
    public KeyAction QuickSlot8KeyAction { get; private set; }
    public bool QuickSlot8Press { get; private set; }
    [Header("Menu KeyAction")]
    private const string SHOW_MOUSE_KEY_ACTION_NAME = "ShowMouse";
    public KeyAction ShowMouseKeyAction { get; private set; }
    public bool ShowMouseHold { get; private set; }
    public KeyAction InventoryMenuKeyAction { get; private set; }
    public bool InventoryPress { get; private set; }
    public KeyAction BuildingMenuKeyAction { get; private set; }
    public bool BuildingPress { get; private set; }
    public KeyAction QuestMenuKeyAction { get; private set; }
    public bool QuestPress { get; private set; }
    public KeyAction EntryMenuKeyAction { get; private set; }
    public KeyAction MapMenuKeyAction { get; private set; }
    public bool MapPress { get; private set; }
    public KeyAction CheatMenuKeyAction { get; private set; }
    public KeyAction VoiceChatPushToTalkKeyAction { get; private set; }
    public bool VoiceChatPushToTalkPressed { get; private set; }
    public bool VoiceChatPushToTalkHold { get; private set; }
    public bool VoiceChatPushToTalkUp { get; private set; }
    [Header("Boat")]
    private const string BOAT_BOOST_KEY_ACTION_NAME = "BoatBoost";
    public KeyAction BoatBoostKeyAction { get; private set; }
    public bool BoatBoostHold { get; private set; }
    private const string BOAT_SAIL_CONTROL_KEY_ACTION_NAME = "BoatSailControl";
    public KeyAction BoatSailControlKeyAction { get; private set; }
    public bool BoatSailControlPressed { get; private set; }
    private const string BOAT_SAIL_ROTATE_LEFT_KEY_ACTION_NAME = "BoatSailRotateLeft";
    public KeyAction BoatSailRotateLeftKeyAction { get; private set; }
    public bool BoatSailRotateLeftHold { get; private set; }
    private const string BOAT_SAIL_ROTATE_RIGHT_KEY_ACTION_NAME = "BoatSailRotateRight";
    public KeyAction BoatSailRotateRightKeyAction { get; private set; }
    public bool BoatSailRotateRightHold { get; private set; }
    [Header("Building Select Item")]
    private const string BUILDING_SELECT_NEXT_ITEM_KEY_ACTION_NAME = "BuildingSelectNextItem";
    public KeyAction BuildingSelectNextItemKeyAction { get; private set; }
    public bool BuildingSelectNextItemPressed { get; private set; }
    private const string BUILDING_SELECT_PREVIOUS_ITEM_KEY_ACTION_NAME = "BuildingSelectPreviousItem";
    public KeyAction BuildingSelectPreviousItemKeyAction { get; private set; }
    public bool BuildingSelectPreviousItemPressed { get; private set; }
    /// <summary>
    /// Publicly settable. While it is true, CalculateInputInWorldScene zeroes MoveX, MoveY and the
    /// four direction holds and skips recomputing the movement, combat and interaction flags in
    /// that block.
    /// </summary>
    public bool CantControl { get; set; }

    public bool ProneHold { get; private set; }
    public bool LeanLeftHold { get; private set; }
    public bool LeanRightHold { get; private set; }
    public bool DropPress { get; private set; }
    public bool EntryPress { get; private set; }
    public bool TreasurePress { get; private set; }
    public bool EscapePressed { get; private set; }

    /// <summary>
    /// Raised during Update on each frame Escape or the gamepad Start button goes down. This
    /// happens before the settings and chat checks, so subscribers still hear it while either is
    /// open.
    /// </summary>
    public event Action OnEscapePressed;

    public bool CheatMenuPress { get; private set; }
    public bool RotateBuildingHold { get; private set; }

    /// <summary>
    /// The left stick after the dead zone is applied. It is zero when no gamepad is connected.
    /// </summary>
    public Vector2 GamepadMoveInput { get; private set; }
    public Vector2 LookInput { get; private set; }
    /// <summary>
    /// The sum of the key axis and the stick axis, clamped to [-1, 1]. D held (1) plus stick x 0.5
    /// gives 1.5, which clamps to 1. A held (-1) plus stick x 0.5 gives -0.5.
    /// </summary>
    public float MoveX { get; private set; }
    public float MoveY { get; private set; }
    /// <summary>
    /// The raw mouse delta plus the right stick scaled by sensitivity. These values are not
    /// clamped.
    /// </summary>
    public float LookX { get; private set; }
    public float LookY { get; private set; }

    public string GamepadScheme => gamepadScheme;
    public string KeyboardAndMouseScheme => keyboardAndMouseScheme;

    #region Singleton
    /// <summary>
    /// Set by the first Awake. Any later InputManager destroys its own GameObject.
    /// </summary>
    public static InputManager Instance;

    public PlayerInput PlayerInput => _playerInput;
    private PlayerInput _playerInput;

    public GamepadVirtualMouseController GamepadVirtualMouseController => _gamepadVirtualMouseController;
    private GamepadVirtualMouseController _gamepadVirtualMouseController;
    #endregion

    private void Awake()
    {
        // The Unity bool conversion treats a destroyed earlier instance as absent, so a new one
        // can take over the slot.
        if (!Instance)
        {
            Instance = this;
            // PlayerInput must sit on this GameObject, because GetMousePosition and the aim
            // scaling read its currentControlScheme.
            _playerInput = GetComponent<PlayerInput>();
            _gamepadVirtualMouseController = GetComponent<GamepadVirtualMouseController>();
        }
        else
        {
            // This destroys the entire duplicate GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    [Header("KeyActions")]
    public KeyAction[] keyActions;

    [Header("Move KeyAction")]
    [SerializeField] private string moveForwardKeyActionName = "MoveForward";
    [SerializeField] private string moveBackKeyActionName = "MoveBackward";
    [SerializeField] private string moveLeftKeyActionName = "MoveLeft";
    [SerializeField] private string moveRightKeyActionName = "MoveRight";

    [Header("Character Action")]
    [SerializeField] private string jumpKeyActionName = "Jump";
    [SerializeField] private string crouchKeyActionName = "Crouch";
    [SerializeField] private string sprintKeyActionName = "Sprint";

    [Header("Weapon KeyAction")]
    [SerializeField] private string fireKeyActionName = "Fire";
    [SerializeField] private string aimKeyActionName = "Aim";
    [SerializeField] private string reloadKeyActionName = "Reload";
    [SerializeField] private string switchFireModeKeyActionName = "SwitchFireMode";

    private const string LIGHT_KEY_ACTION_NAME = "Light";

    [Header("Action KeyAction")]
    [SerializeField] private string interactKeyActionName = "Interact";
    [SerializeField] private string interactSecondaryKeyActionName = "InteractSecondary";

    [Header("QuickSlot")]
    [SerializeField] private string quickSlot1KeyActionName = "QuickSlot1";
    [SerializeField] private string quickSlot2KeyActionName = "QuickSlot2";
    [SerializeField] private string quickSlot3KeyActionName = "QuickSlot3";
    [SerializeField] private string quickSlot4KeyActionName = "QuickSlot4";
    [SerializeField] private string quickSlot5KeyActionName = "QuickSlot5";
    [SerializeField] private string quickSlot6KeyActionName = "QuickSlot6";
    [SerializeField] private string quickSlot7KeyActionName = "QuickSlot7";
    [SerializeField] private string quickSlot8KeyActionName = "QuickSlot8";

    [SerializeField] private string inventoryMenuKeyActionName = "InventoryMenu";
    [SerializeField] private string buildingMenuKeyActionName = "BuildingMenu";
    [SerializeField] private string questMenuKeyActionName = "QuestMenu";
    [SerializeField] private string entryMenuKeyActionName = "EntryMenu";
    [SerializeField] private string mapMenuKeyActionName = "MapMenu";
    [SerializeField] private string cheatMenuKeyActionName = "CheatMenu";

    [Header("Voice Chat")]
    [SerializeField] private string voiceChatPushToTalkKeyActionName = "VoiceChatPushToTalk";

    /// <summary>
    /// Compared by string equality with PlayerInput.currentControlScheme, so it must match the
    /// scheme name in the input actions asset exactly.
    /// </summary>
    [SerializeField] private string gamepadScheme = "Gamepad";
    [SerializeField] private string keyboardAndMouseScheme = "Keyboard&Mouse";

    [Header("KeyCode Sprite")]
    [SerializeField] private Sprite defaultKeyCodeSprite;
    [SerializeField] private SerializableDictionary<KeyCode, Sprite> keyCodeSpriteDictionary;

    /// <summary>
    /// Runs in the editor when inspector values change, so an edited name or array is resolved
    /// again at once. A warning is logged for each name that still has no match.
    /// </summary>
    private void OnValidate()
    {
        RefreshKeyActions();
    }

    /// <summary>
    /// Adds a null entry for every KeyCode not yet present, so the dictionary lists every key.
    /// GetSpriteForKeycode treats those null entries the same as missing ones.
    /// </summary>
    private void CheckKeyCodeSpriteDictionary()
    {
        foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
        {
            if (keyCodeSpriteDictionary.ContainsKey(keyCode) == false)
            {
                keyCodeSpriteDictionary.Add(keyCode, null);
            }
        }
    }

    /// <summary>
    /// Start runs before the first Update, so the KeyAction properties are resolved before
    /// CalculateInputInWorldScene first reads them.
    /// </summary>
    private void Start()
    {
        RefreshKeyActions();
    }

    /// <summary>
    /// Public, so it can be called again after keyActions or the names change. Each lookup is
    /// independent, and a miss leaves that property at its previous value.
    /// </summary>
    public void RefreshKeyActions()
    {
        if (TryGetKeyAction(moveForwardKeyActionName, out KeyAction moveForward)) MoveForwardKeyAction = moveForward;
        if (TryGetKeyAction(moveBackKeyActionName, out KeyAction moveBack)) MoveBackwardKeyAction = moveBack;
        if (TryGetKeyAction(moveLeftKeyActionName, out KeyAction moveLeft)) MoveLeftKeyAction = moveLeft;
        if (TryGetKeyAction(moveRightKeyActionName, out KeyAction moveRight)) MoveRightKeyAction = moveRight;

        if (TryGetKeyAction(jumpKeyActionName, out KeyAction jump)) JumpKeyAction = jump;
        if (TryGetKeyAction(crouchKeyActionName, out KeyAction crouch)) CrouchKeyAction = crouch;
        if (TryGetKeyAction(sprintKeyActionName, out KeyAction sprint)) SprintKeyAction = sprint;

        if (TryGetKeyAction(fireKeyActionName, out KeyAction fire)) FireKeyAction = fire;
        if (TryGetKeyAction(aimKeyActionName, out KeyAction aim)) AimKeyAction = aim;
        if (TryGetKeyAction(reloadKeyActionName, out KeyAction reload)) ReloadKeyAction = reload;
        if (TryGetKeyAction(switchFireModeKeyActionName, out KeyAction switchFireMode)) SwitchFireModeKeyAction = switchFireMode;

        if (TryGetKeyAction(interactKeyActionName, out KeyAction interact)) InteractKeyAction = interact;
        if (TryGetKeyAction(interactSecondaryKeyActionName, out KeyAction interactSecondary)) InteractSecondaryKeyAction = interactSecondary;

        if (TryGetKeyAction(LIGHT_KEY_ACTION_NAME, out KeyAction light)) LightKeyAction = light;
        
        if (TryGetKeyAction(quickSlot1KeyActionName, out KeyAction quickSlot1)) QuickSlot1KeyAction = quickSlot1;
        if (TryGetKeyAction(quickSlot2KeyActionName, out KeyAction quickSlot2)) QuickSlot2KeyAction = quickSlot2;
        if (TryGetKeyAction(quickSlot3KeyActionName, out KeyAction quickSlot3)) QuickSlot3KeyAction = quickSlot3;
        if (TryGetKeyAction(quickSlot4KeyActionName, out KeyAction quickSlot4)) QuickSlot4KeyAction = quickSlot4;
        if (TryGetKeyAction(quickSlot5KeyActionName, out KeyAction quickSlot5)) QuickSlot5KeyAction = quickSlot5;
        if (TryGetKeyAction(quickSlot6KeyActionName, out KeyAction quickSlot6)) QuickSlot6KeyAction = quickSlot6;
        if (TryGetKeyAction(quickSlot7KeyActionName, out KeyAction quickSlot7)) QuickSlot7KeyAction = quickSlot7;
        if (TryGetKeyAction(quickSlot8KeyActionName, out KeyAction quickSlot8)) QuickSlot8KeyAction = quickSlot8;

        if (TryGetKeyAction(SHOW_MOUSE_KEY_ACTION_NAME, out KeyAction showMouse)) ShowMouseKeyAction = showMouse;

        if (TryGetKeyAction(cheatMenuKeyActionName, out KeyAction cheatMenu)) CheatMenuKeyAction = cheatMenu;

        if (TryGetKeyAction(inventoryMenuKeyActionName, out KeyAction inventoryMenu)) InventoryMenuKeyAction = inventoryMenu;
        if (TryGetKeyAction(buildingMenuKeyActionName, out KeyAction buildingMenu)) BuildingMenuKeyAction = buildingMenu;
        if (TryGetKeyAction(questMenuKeyActionName, out KeyAction questMenu)) QuestMenuKeyAction = questMenu;
        if (TryGetKeyAction(entryMenuKeyActionName, out KeyAction entryMenu)) EntryMenuKeyAction = entryMenu;
        if (TryGetKeyAction(mapMenuKeyActionName, out KeyAction mapMenu)) MapMenuKeyAction = mapMenu;

        if (TryGetKeyAction(voiceChatPushToTalkKeyActionName, out KeyAction voiceChatPushToTalk)) VoiceChatPushToTalkKeyAction = voiceChatPushToTalk;

        if (TryGetKeyAction(BOAT_BOOST_KEY_ACTION_NAME, out KeyAction boatBoost)) BoatBoostKeyAction = boatBoost;
        if (TryGetKeyAction(BOAT_SAIL_CONTROL_KEY_ACTION_NAME, out KeyAction boatSailControl)) BoatSailControlKeyAction = boatSailControl;
        if (TryGetKeyAction(BOAT_SAIL_ROTATE_LEFT_KEY_ACTION_NAME, out KeyAction boatSailRotateLeft)) BoatSailRotateLeftKeyAction = boatSailRotateLeft;
        if (TryGetKeyAction(BOAT_SAIL_ROTATE_RIGHT_KEY_ACTION_NAME, out KeyAction boatSailRotateRight)) BoatSailRotateRightKeyAction = boatSailRotateRight;

        if (TryGetKeyAction(BUILDING_SELECT_NEXT_ITEM_KEY_ACTION_NAME, out KeyAction buildingSelectNextItem)) BuildingSelectNextItemKeyAction = buildingSelectNextItem;
        if (TryGetKeyAction(BUILDING_SELECT_PREVIOUS_ITEM_KEY_ACTION_NAME, out KeyAction buildingSelectPreviousItem)) BuildingSelectPreviousItemKeyAction = buildingSelectPreviousItem;
    }

    private bool TryGetKeyAction(string keyName, out KeyAction keyAction)
    {
        // 尝试获取的方法，成功返回true，失败返回false
        keyAction = keyActions.FirstOrDefault(x => x.keyName == keyName);
        if (keyAction != null)
        {
            return true;
        }
        else
        {
            BrideBexLogger.LogWarning(this, keyName + " key not found");
            return false;
        }
    }

    /// <summary>
    /// The order of the early returns decides what stays live. Escape and the cheat key still work
    /// while the settings UI is open. Push-to-talk still works while text chat has focus.
    /// Everything after the settings or chat return is cleared while that return is taken.
    /// </summary>
    private void CalculateInputInWorldScene()
    {
        // The four returns up to the shutdown check clear nothing, so while any of them is taken,
        // every flag keeps the value it had on the last frame that was computed.
        if (!Global.code)
            return;
        if (Mainframe.code == null)
            return;

        if (Mainframe.code.UILoadingScreenIsOpen)
            return;

        if (Mainframe.code.UIRunnerShutDownIsOpen)
            return;

        // Computed before the settings and chat returns, so it stays live in those states.
        MouseLeftPressed = Input.GetMouseButtonDown(0);

        // When no gamepad is connected, Gamepad.current is null and the ?? false fallback leaves
        // only the keyboard test.
        EscapePressed = Input.GetKeyDown(KeyCode.Escape) ||
            (Gamepad.current?.startButton.wasPressedThisFrame ?? false);

        if (EscapePressed)
        {
            OnEscapePressed?.Invoke();
        }

        // Read before the settings check, so the cheat key also works with settings open.
        CheatMenuPress = Input.GetKeyDown(CheatMenuKeyAction.keyCode);

        // With settings open, every flag below this point is cleared so nothing stays held or
        // pressed.
        if (Mainframe.code.uiSettings.gameObject.activeSelf)
        {
            ShowMouseHold = false;
            VoiceChatPushToTalkPressed = VoiceChatPushToTalkHold = VoiceChatPushToTalkUp = false;
            ClearWorldInput();
            return;
        }

        // Computed after the settings return but before the chat return, so it keeps updating
        // while text chat has focus.
        ShowMouseHold = Input.GetKey(ShowMouseKeyAction.keyCode);

        // 语音聊天按键
        VoiceChatPushToTalkPressed = Input.GetKeyDown(VoiceChatPushToTalkKeyAction.keyCode);
        VoiceChatPushToTalkHold = Input.GetKey(VoiceChatPushToTalkKeyAction.keyCode);
        VoiceChatPushToTalkUp = Input.GetKeyUp(VoiceChatPushToTalkKeyAction.keyCode);

        if (Global.code.uiCombat.UIInGameTextChat.IsChatInputActive)
        {
            ClearWorldInput();
            return;
        }

        // 地图
        MapPress = Input.GetKeyDown(MapMenuKeyAction.keyCode) ||
            (Gamepad.current?.dpad.up.wasPressedThisFrame ?? false);

        // 建造
        BuildingPress = Input.GetKeyDown(BuildingMenuKeyAction.keyCode) ||
            (Gamepad.current?.dpad.right.wasPressedThisFrame ?? false);

        // 背包
        InventoryPress = Input.GetKeyDown(InventoryMenuKeyAction.keyCode) ||
            (Gamepad.current?.dpad.down.wasPressedThisFrame ?? false);

        // 任务
        QuestPress = Input.GetKeyDown(QuestMenuKeyAction.keyCode) ||
            (Gamepad.current?.dpad.left.wasPressedThisFrame ?? false);

        // 词条
        EntryPress = Input.GetKeyDown(EntryMenuKeyAction.keyCode);

        // When opposite keys are both held, they cancel out. Left and right together give
        // MoveXButton 0, and the same holds for forward and back.
        bool leftKey = Input.GetKey(MoveLeftKeyAction.keyCode);
        bool rightKey = Input.GetKey(MoveRightKeyAction.keyCode);
        bool forwardKey = Input.GetKey(MoveForwardKeyAction.keyCode);
        bool backKey = Input.GetKey(MoveBackwardKeyAction.keyCode);
        if (leftKey && !rightKey)
        {
            MoveXButton = -1;
        }
        else if (rightKey && !leftKey)
        {
            MoveXButton = 1;
        }
        else
        {
            MoveXButton = 0;
        }

        if (forwardKey && !backKey)
        {
            MoveYButton = 1;
        }
        else if (backKey && !forwardKey)
        {
            MoveYButton = -1;
        }
        else
        {
            MoveYButton = 0;
        }

        // ReadValue gives the stick vector in [-1, 1] per axis. With no gamepad, the fallback is
        // Vector2.zero.
        GamepadMoveInput = Gamepad.current?.leftStick.ReadValue() ?? Vector2.zero;

        if (GamepadMoveInput.magnitude < deadZoneLeftJoystick)
        {
            GamepadMoveInput = Vector2.zero;
        }

        // Example: W held (1) with the stick at y -0.3 gives 0.7. With no keys held, the stick
        // value passes through unchanged.
        MoveX = Mathf.Clamp(MoveXButton + GamepadMoveInput.x, -1, 1);
        MoveY = Mathf.Clamp(MoveYButton + GamepadMoveInput.y, -1, 1);

        // These are legacy Input Manager axis names, read raw without smoothing. Only the stick
        // part is multiplied by RightStickSensitivity, while the mouse delta is used as is.
        float mouseX = Input.GetAxisRaw("Mouse X");
        float mouseY = Input.GetAxisRaw("Mouse Y");
        Vector2 look = Gamepad.current?.rightStick.ReadValue() ?? Vector2.zero;

        // This uses the same whole-vector magnitude test as the left stick, with its own
        // threshold.
        if (look.magnitude < deadZoneRightJoystick)
        {
            look = Vector3.zero;
        }

        // Holding Left Alt zeroes both the mouse and stick look for that frame.
        if (!Input.GetKey(KeyCode.LeftAlt))
        {
            LookX = mouseX + look.x * Mainframe.code.SettingManager.RightStickSensitivity;
            LookY = mouseY + look.y * Mainframe.code.SettingManager.RightStickSensitivity;
        }
        else
        {
            LookX = 0;
            LookY = 0;
        }

        // Inversion is applied after the Alt check and before the aim scaling below. It flips the
        // mouse and stick parts together.
        if (Mainframe.code.SettingManager.InvertMouseAxisX) LookX *= -1;
        if (Mainframe.code.SettingManager.InvertMouseAxisY) LookY *= -1;

        // Movement, combat and interaction flags are recomputed only when neither CantControl nor
        // Global.code.OnGUI is set.
        if (!CantControl && !Global.code.OnGUI)
        {
            // 移动
            ForwardHold = Input.GetKey(MoveForwardKeyAction.keyCode) ||
                (Gamepad.current?.leftStick.up.isPressed ?? false);
            BackHold = Input.GetKey(MoveBackwardKeyAction.keyCode) ||
                (Gamepad.current?.leftStick.down.isPressed ?? false);
            LeftHold = Input.GetKey(MoveLeftKeyAction.keyCode) ||
                (Gamepad.current?.leftStick.left.isPressed ?? false);
            RightHold = Input.GetKey(MoveRightKeyAction.keyCode) ||
                (Gamepad.current?.leftStick.right.isPressed ?? false);

            // The right trigger acts as fire and the left trigger as aim. The static
            // IsHoldingMouse helpers use the same trigger-to-button mapping.
            FirePressed = Input.GetKeyDown(FireKeyAction.keyCode) ||
                (Gamepad.current?.rightTrigger.wasPressedThisFrame ?? false);
            FireHold = Input.GetKey(FireKeyAction.keyCode) ||
                (Gamepad.current?.rightTrigger.isPressed ?? false);
            ZoomPress = Input.GetKeyDown(AimKeyAction.keyCode) ||
                (Gamepad.current?.leftTrigger.wasPressedThisFrame ?? false);
            ZoomHold = Input.GetKey(AimKeyAction.keyCode) ||
                (Gamepad.current?.leftTrigger.isPressed ?? false);

            // Under the gamepad scheme, aiming multiplies look a second time. This also scales any
            // mouse delta already in LookX. Example: with stick x 0.8, RightStickSensitivity 2 and
            // ControllerAimSensitivity 0.5, LookX goes from 1.6 to 0.8.
            if (ZoomPress || ZoomHold)
            {
                if (_playerInput.currentControlScheme == gamepadScheme)
                {
                    LookX *= Mainframe.code.SettingManager.ControllerAimSensitivity;
                    LookY *= Mainframe.code.SettingManager.ControllerAimSensitivity;
                }
            }

            // 换子弹
            ReloadPressed = Input.GetKeyDown(ReloadKeyAction.keyCode) ||
                (Gamepad.current?.buttonNorth.wasPressedThisFrame ?? false);
            // 跳
            JumpHold = Input.GetKey(JumpKeyAction.keyCode) ||
                (Gamepad.current?.leftStickButton.isPressed ?? false);
            // Jump on the gamepad is the left stick click. JumpHold and JumpPressed read the same
            // control.
            JumpPressed = Input.GetKeyDown(JumpKeyAction.keyCode) ||
                (Gamepad.current?.leftStickButton.wasPressedThisFrame ?? false);
            CrouchHold = Input.GetKey(CrouchKeyAction.keyCode) ||
                (Gamepad.current?.rightShoulder.isPressed ?? false);
            // 奔跑
            SprintHold = Input.GetKey(SprintKeyAction.keyCode) ||
                (Gamepad.current?.leftShoulder.isPressed ?? false);

            // 发射模式
            FireModePressed = Input.GetKeyDown(SwitchFireModeKeyAction.keyCode);

            // 拾取/交互
            InteractPressed = Input.GetKeyDown(InteractKeyAction.keyCode) ||
                (Gamepad.current?.buttonWest.wasPressedThisFrame ?? false);
            // Interact maps to the west face button and the secondary interact maps to the south
            // face button, each with press, hold and release flags.
            InteractHold = Input.GetKey(InteractKeyAction.keyCode) ||
                (Gamepad.current?.buttonWest.isPressed ?? false);
            InteractUp = Input.GetKeyUp(InteractKeyAction.keyCode) ||
                (Gamepad.current?.buttonWest.wasReleasedThisFrame ?? false);

            // 备用交互键
            InteractSecondaryPressed = Input.GetKeyDown(InteractSecondaryKeyAction.keyCode) ||
                (Gamepad.current?.buttonSouth.wasPressedThisFrame ?? false);
            InteractSecondaryHold = Input.GetKey(InteractSecondaryKeyAction.keyCode) ||
                (Gamepad.current?.buttonSouth.isPressed ?? false);
            InteractSecondaryUp = Input.GetKeyUp(InteractSecondaryKeyAction.keyCode) ||
                (Gamepad.current?.buttonSouth.wasReleasedThisFrame ?? false);

            // 灯
            LightPressed = Input.GetKeyDown(LightKeyAction.keyCode);
        }
        else
        {
            // Only the movement axes and the four direction holds are reset here. LookX and LookY
            // keep their computed values, so the camera can still turn.
            MoveX = 0;
            MoveY = 0;
            LeftHold = false;
            RightHold = false;
            ForwardHold = false;
            BackHold = false;
        }
        
        // 快捷栏
        QuickSlot1Press = Input.GetKeyDown(QuickSlot1KeyAction.keyCode);
        // The eight quick slot flags and the boat and building-select flags below are
        // keyboard-only. They are computed even while CantControl or OnGUI is set.
        QuickSlot2Press = Input.GetKeyDown(QuickSlot2KeyAction.keyCode);
        QuickSlot3Press = Input.GetKeyDown(QuickSlot3KeyAction.keyCode);
        QuickSlot4Press = Input.GetKeyDown(QuickSlot4KeyAction.keyCode);
        QuickSlot5Press = Input.GetKeyDown(QuickSlot5KeyAction.keyCode);
        QuickSlot6Press = Input.GetKeyDown(QuickSlot6KeyAction.keyCode);
        QuickSlot7Press = Input.GetKeyDown(QuickSlot7KeyAction.keyCode);
        QuickSlot8Press = Input.GetKeyDown(QuickSlot8KeyAction.keyCode);

        // The boat flags pair a held boost and held sail rotation with a single-frame sail control
        // press.
        BoatBoostHold = Input.GetKey(BoatBoostKeyAction.keyCode);
        BoatSailControlPressed = Input.GetKeyDown(BoatSailControlKeyAction.keyCode);
        BoatSailRotateLeftHold = Input.GetKey(BoatSailRotateLeftKeyAction.keyCode);
        BoatSailRotateRightHold = Input.GetKey(BoatSailRotateRightKeyAction.keyCode);
        BuildingSelectNextItemPressed = Input.GetKeyDown(BuildingSelectNextItemKeyAction.keyCode);
        BuildingSelectPreviousItemPressed = Input.GetKeyDown(BuildingSelectPreviousItemKeyAction.keyCode);
    }

    /// <summary>
    /// Resets the world-scene flags and axes only. MouseLeftPressed, EscapePressed, CheatMenuPress,
    /// ShowMouseHold, the push-to-talk flags and GamepadMoveInput are left for the caller to
    /// handle.
    /// </summary>
    private void ClearWorldInput()
    {
        MapPress = BuildingPress = InventoryPress = QuestPress = EntryPress = false;
        MoveX = MoveY = LookX = LookY = 0;
        ForwardHold = BackHold = LeftHold = RightHold = false;
        FirePressed = FireHold = ZoomPress = ZoomHold = ReloadPressed = false;
        JumpHold = JumpPressed = CrouchHold = SprintHold = FireModePressed = false;
        InteractPressed = InteractHold = InteractUp = false;
        InteractSecondaryPressed = InteractSecondaryHold = InteractSecondaryUp = LightPressed = false;
        QuickSlot1Press = QuickSlot2Press = QuickSlot3Press = QuickSlot4Press = false;
        QuickSlot5Press = QuickSlot6Press = QuickSlot7Press = QuickSlot8Press = false;
        BoatBoostHold = BoatSailControlPressed = BoatSailRotateLeftHold = BoatSailRotateRightHold = false;
        BuildingSelectNextItemPressed = BuildingSelectPreviousItemPressed = false;
    }

    /// <summary>
    /// Runs once per frame. Scripts that read one-frame Pressed flags in their own Update may see
    /// this frame's or the previous frame's values, depending on script execution order.
    /// </summary>
    private void Update()
    {
        CalculateInputInWorldScene();
    }

    /// <summary>
    /// Polls the current state, so it returns true when the left mouse button or the gamepad right
    /// trigger is held.
    /// </summary>
    public static bool IsHoldingMouseLeft()
    {
        return Input.GetMouseButton(0) ||
            (Gamepad.current?.rightTrigger.isPressed ?? false);
    }

    public static bool IsHoldingMouseLeft(PointerEventData eventData)
    {
        // eventData.button only says which button the event came from. While the right trigger is
        // held, this returns true for an event from any button.
        return eventData.button == PointerEventData.InputButton.Left ||
            (Gamepad.current?.rightTrigger.isPressed ?? false);
    }

    public static bool IsHoldingMouseRight()
    {
        return Input.GetMouseButton(1) ||
            (Gamepad.current?.leftTrigger.isPressed ?? false);
    }

    public static bool IsHoldingMouseRight(PointerEventData eventData)
    {
        // This mirrors the left-button version, with the right button and the left trigger.
        return eventData.button == PointerEventData.InputButton.Right ||
            (Gamepad.current?.leftTrigger.isPressed ?? false);
    }

    public static bool IsMouseLeftClicked(PointerEventData eventData)
    {
        // The trigger half is true only on the frame the trigger goes down, while the button half
        // is true for any left-button event.
        return eventData.button == PointerEventData.InputButton.Left ||
            (Gamepad.current?.rightTrigger.wasPressedThisFrame ?? false);
    }

    public static bool IsMouseRightClicked(PointerEventData eventData)
    {
        return eventData.button == PointerEventData.InputButton.Right ||
            (Gamepad.current?.leftTrigger.wasPressedThisFrame ?? false);
    }

    /// <summary>
    /// 直接获取鼠标/虚拟鼠标的位置
    /// </summary>
    /// <returns></returns>
    public Vector3 GetMousePosition()
    {
        // Keyboard and mouse returns Input.mousePosition in screen pixels. The gamepad scheme
        // returns the virtual mouse position, a Vector2 widened with z = 0. Any other scheme
        // returns Vector3.zero.
        if (PlayerInput.currentControlScheme == KeyboardAndMouseScheme)
        {
            return Input.mousePosition;
        }
        else if (PlayerInput.currentControlScheme == GamepadScheme)
        {
            return GamepadVirtualMouseController.VirtualMouse.position.ReadValue();
        }

        return default;
    }

    /// <summary>
    /// 获取键码对应的图片
    /// </summary>
    /// <param name="keyCode"></param>
    /// <returns></returns>
    public Sprite GetSpriteForKeycode(KeyCode keyCode)
    {
        // The sprite test also rejects null entries, such as those added by
        // CheckKeyCodeSpriteDictionary, so they fall through to the default sprite with a warning.
        if (keyCodeSpriteDictionary.TryGetValue(keyCode, out Sprite sprite) && sprite)
        {
            return sprite;
        }
        else
        {
            BrideBexLogger.LogWarning(this, $"Keycode {keyCode} not found in dictionary, return default sprite");
            return defaultKeyCodeSprite;
        }
    }
}
