/*
 * Networked fuel store: the state authority owns FuelAmount, and other peers change it only
 * through RPCs. Adding fuel runs AddFuel on the requesting peer, RPC_AddFuel on the authority,
 * then RPC_ConsumeFuel on all peers. Only the requester acts on that last call. CanAddFuel blocks
 * a second request while one is in flight, and each FuelAmount change refreshes the interaction
 * display.
 */
using UnityEngine;
using Fusion;

public partial class Tank : NetworkBehaviour
{
    private TankIndicator _indicator => interaction.InteractionIndicator as TankIndicator;

    public float WorkRange;
    public float MaxFualAmount;
    [Networked(OnChanged = nameof(FuelAmountChanged))] public float FuelAmount { get; set; }

    bool CanAddFuel;

    [SerializeField] private Interaction interaction;

    public override void Spawned()
    {
        if (Object.HasStateAuthority)
        {
            // Only the authority writes networked state, while CanAddFuel is local and reset on
            // every peer.
            FuelAmount = 0;
        }
        CanAddFuel = true;
    }

    public void AddFuel(float fuelAmount = 1, bool showHint = true)
    {
        if (CanAddFuel == false) return; // 在CanAddFuel为false时，禁止添加燃料

        // With showHint false the bottle check is skipped entirely, and the request goes ahead.
        if (Global.code.Player.GetItemAmountByID(RM.code.bottleOfFuel.ItemID) <= 0 && showHint == true)
        {
            Global.code.uiCombat.AddHint(Global.code.Player.MyBuildController.DontHaveHint.GetLocalizedString() + RM.code.bottleOfFuel.DisplayName, Color.red, -99);
            return;
        }

        CanAddFuel = false;
        RPC_AddFuel(Runner.LocalPlayer, fuelAmount);
    }
    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_AddFuel(PlayerRef playerRef, float amount)
    {
        bool pass = false;
        if (IsValidAmount(amount) && FuelAmount < MaxFualAmount)        
        {
            // The sum is clamped to the maximum. For example, 9.5 + 1 with a maximum of 10 stores
            // 10 and still reports success.
            FuelAmount = Mathf.Min(FuelAmount + amount, MaxFualAmount);
            pass = true;
        }

        // The result is broadcast so the requesting peer can consume its bottle and unlock further
        // adds.
        RPC_ConsumeFuel(playerRef, pass);
    }

    // 广播更新燃料消耗
    [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
    public void RPC_ConsumeFuel(PlayerRef playerRef, bool pass)
    {
        if (playerRef == Runner.LocalPlayer)
        {
            if (pass)
            {
                RM.code.PlayOneShot(Global.code.Player.sndAddFood, Random.Range(0.9f, 1.1f));
                Global.code.Player.ConsumeItem(RM.code.bottleOfFuel.ItemID, 1); // 消耗一个 fuel
            }
            // Reset on failure too, so a rejected request doesn't leave this peer unable to add
            // fuel.
            CanAddFuel = true;
        }
    }

    static void FuelAmountChanged(Changed<Tank> changed)
    {
        changed.Behaviour.interaction.RefreshDisplay();
    }

    // 在内部消耗油量的方法
    public void ConsumeFuel(float amount)
    {
        if (FuelAmount >= amount) RPC_SetEngineState(amount); // 开启引擎时消耗的油量
    }

    // 检查油量是否足够的方法
    public bool HaveFuel(float amount)
    {
        if (FuelAmount >= amount) return true;

        return false;
    }

    [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_SetEngineState(float amount)
    {
        // The authority checks again because FuelAmount may have dropped between the caller's
        // check and this RPC.
        if (!IsValidAmount(amount) || FuelAmount < amount) return;

        FuelAmount -= amount;
    }

    private static bool IsValidAmount(float amount)
    {
        // Rejects negatives and infinities; NaN also fails the >= test.
        return amount >= 0f && !float.IsInfinity(amount);
    }

    // 检查是否加满油了
    public bool IsFull()
    {
        if (FuelAmount >= MaxFualAmount)
        {
            return true;
        }
        return false;
    }
}
