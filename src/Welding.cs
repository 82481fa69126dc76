/*
 * Runs the welding repair tool each frame. It shows the held item's remaining charge on a colored
 * gauge, raycasts from the screen center onto the "Building Piece" layer, outlines the target
 * piece and repairs it while the left mouse button is held. SetWorkingState arms or disarms the
 * tool with its item, and ToggleWeling switches the working flag, sound target and effect.
 * ShutDownWelding and ReleaseRepairPiece drop the target, remove its outline and hide the panel.
 * While working, charge drains at PowerConsumingRate per second and durability rises at
 * RepairSpeed per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class Welding : MonoBehaviour
{
    [SerializeField]
    private Item ItemWeling;

    [SerializeField]
    private BuildingPiece currentLookingAtBuildingPiece;

    [SerializeField]
    private float RepairSpeed;
    [SerializeField]
    private float PowerConsumingRate;
    [SerializeField]
    private Image PowerImage;
    [SerializeField]
    private AudioSource AudioSource;

    [SerializeField]
    private GameObject Effect;
    [SerializeField]
    private bool StartWorking;

    public bool working;
    public bool Working
    {
        get => working;
        set => working = value;
    }
    private float remainPower;
    private Camera _mainCamera;
    private float volumeValue;
    private void Start()
    {
        Effect.SetActive(false);
    }
    /// <summary>
    /// Disarming also clears Working, the sound target and the current target; arming only stores
    /// the state and item and leaves Working to ToggleWeling.
    /// </summary>
    public void SetWorkingState(bool state, Item welding = null)
    {
        StartWorking = state;
        ItemWeling = welding;
        if (!StartWorking)
        {
            Working = false;
            volumeValue = 0f;
            ReleaseRepairPiece();
            Effect.SetActive(false);
        }

    }
    public void ToggleWeling(bool work)
    {
        // Exits early when the state is unchanged, so the volume and effect change only on a
        // switch.
        if (Working == work) return;
        if (work)
            Working = work && ItemWeling && ItemWeling.Condition > 0;
        else
        {
            Working = false;
            ReleaseRepairPiece();
        }
        volumeValue = Working ? 1 : 0;
        Effect.SetActive(Working);

    }
    private BuildingPiece curPiece;
    public void ConfirmRepairPiece(BuildingPiece buildingPiece)
    {
        // Fully repaired pieces are never taken as a target, so they never get an outline.
        if (buildingPiece.Durability >= buildingPiece.MaxDurability)
            return;
        if (currentLookingAtBuildingPiece && currentLookingAtBuildingPiece == buildingPiece)
        {
            return;
        }
        else
        {
            // Switching targets first removes the outline from the previous piece.
            if (currentLookingAtBuildingPiece && currentLookingAtBuildingPiece.TryGetComponent(out Outline outline))
            {
                Destroy(outline);
            }
        }
        currentLookingAtBuildingPiece = buildingPiece;

        // The target is stored at any distance, but an outline is added only within IsClose's 4
        // units.
        if (IsClose())
        {
            if (!currentLookingAtBuildingPiece.GetComponent<Outline>())
            {
                currentLookingAtBuildingPiece.gameObject.AddComponent<Outline>();
            }
        }
    }
    public void ReleaseRepairPiece()
    {
        if (currentLookingAtBuildingPiece)
        {
            if (currentLookingAtBuildingPiece.TryGetComponent(out Outline outline))
            {
                Destroy(outline);
            }
            currentLookingAtBuildingPiece = null;
        }

        Global.code.uiCombat.HideWeldingPenal();
    }
    void Update()
    {
        RepairPiece();


    }
    private void RepairPiece()
    {
        if (ItemWeling)
            remainPower = ItemWeling.Condition / ItemWeling.MaxCondition;
        else
            remainPower = 0;
        PowerImage.fillAmount = remainPower;
        if (remainPower > 0.2f && remainPower <= 0.5f)
        {
            PowerImage.color = Color.yellow;
        }
        else if (remainPower <= 0.2f)
        {
            PowerImage.color = Color.red;
        }
        else
        {
            PowerImage.color = Color.white;
        }

        // Eases the volume toward its target at a rate of about three per second instead of
        // jumping.
        AudioSource.volume = Mathf.Lerp(AudioSource.volume, volumeValue, Time.deltaTime * 3);

        if (!IsPlayerHoldingRepairTool())
        {
            ShutDownWelding();
            return;
        }

        FindMainCameraIfNotSet();
        Ray ray = RPGCamera.code.cam.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
        // The shift builds a mask that contains only the building piece layer.
        int layerMask = 1 << LayerMask.NameToLayer("Building Piece");
        if (!Physics.Raycast(ray, out RaycastHit raycastHit, float.MaxValue, layerMask, QueryTriggerInteraction.Ignore))
        {
            ShutDownWelding();
            return;
        }

        Transform objectHit = raycastHit.transform;
        if (objectHit.TryGetComponent(out BuildingPiece buildingPiece))
        {
            curPiece = buildingPiece;
            this.ConfirmRepairPiece(buildingPiece);
        }
        // A hit can also be a damageable body part whose mainObj carries the BuildingPiece.
        if (
          objectHit.TryGetComponent(out DamageableBodyPart damageableBodyPart)
          && damageableBodyPart.mainObj.TryGetComponent(out BuildingPiece buildingPiece1))
        {
            curPiece = buildingPiece1;
            this.ConfirmRepairPiece(buildingPiece1);
        }
        // curPiece keeps earlier values; if ConfirmRepairPiece declined the hit piece, for example
        // because it is fully repaired, the two differ and welding shuts down.
        if (curPiece != currentLookingAtBuildingPiece)
        {
            ShutDownWelding();
            return;
        }


        if (!IsClose())
        {
            ShutDownWelding();
            return;
        }
        if (Global.code.Player.MyBuildController.M_SelectedPiece)
        {
            ShutDownWelding();
            return;
        }
        if (Global.code.OnGUI)
        {
            ShutDownWelding();
            return;
        }
        if (!currentLookingAtBuildingPiece)
            return;
        if (!currentLookingAtBuildingPiece.Object)
            return;

        // For example, the prompt reads the repair label followed by "Wall (40 / 100)".
        int curValue = currentLookingAtBuildingPiece.Durability;
        float maxValue = currentLookingAtBuildingPiece.MaxDurability;

        Global.code.uiCombat.ShowWeldingRepairProgress(Global.code.Player.MyBuildController.Repair.GetLocalizedString() + string.Format("{0} ({1} / {2})", currentLookingAtBuildingPiece.DisplayName, curValue, maxValue));

        if (!StartWorking)
        {
            ToggleWeling(false);
            return;
        }
        if (!ItemWeling)
        {
            ToggleWeling(false);
            return;
        }
        if (ItemWeling.Condition <= 0)
        {
            ToggleWeling(false);
            return;
        }

        if (Input.GetMouseButton(0) && !Global.code.OnGUI)
        {
            // Holding the button on a fully repaired piece switches the tool off.
            if (curValue >= maxValue)
            {
                ToggleWeling(false);
                return;
            }
            else
            {
                ToggleWeling(true);
            }
        }
        else
        {
            ToggleWeling(false);
        }


        if (Working == false)
        {
            return;
        }

        else if (Working == true)
        {
            // With PowerConsumingRate 5 at 60 fps, about 0.083 condition drains per frame.
            ItemWeling.Condition -= Time.deltaTime * PowerConsumingRate;
            if (PlayerWeapons.code.StartWithQuickSlot)
                Global.code.uiCombat.RefreshQuickSlot();
            // Repair is applied as negative damage, RepairSpeed per second while working.
            currentLookingAtBuildingPiece.TakeDamage(new DamageInfo(-RepairSpeed * Time.deltaTime, Global.code.Player.transform, true));
        }
    }
    private void ShutDownWelding()
    {
        // ToggleWeling(false) already releases the piece, so the else branch covers only the idle
        // case.
        if (Working)
        {
            ToggleWeling(false);
            return;
        }
        else
        {
            ReleaseRepairPiece();
        }
    }

    void FindMainCameraIfNotSet()
    {
        if (!_mainCamera && Camera.main != null)
            _mainCamera = Camera.main;
        if (!_mainCamera.gameObject.activeSelf && Camera.main != null)
            _mainCamera = Camera.main;
    }
    private bool IsPlayerHoldingRepairTool()
    {
        // The tool counts as held only when the item ID in hand matches RM.code.Welding's ID.
        if (Global.code.Player.weaponInHand && Global.code.Player.weaponInHand._item.ItemID == RM.code.Welding.ItemID)
            return true;
        else
            return false;
    }
    bool IsClose()
    {
        return currentLookingAtBuildingPiece
            && Vector3.Distance(currentLookingAtBuildingPiece.transform.position, RPGCamera.code.transform.position) <= 4;
    }
}
