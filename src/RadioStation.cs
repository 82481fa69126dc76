/*
 * Adds itself to Mainframe.code.RadioSystem.ActiveRadioStationCount while enabled and opens the
 * radio UI when interacted with. Interact checks power first and shows a red hint when there is
 * none, then tells the UI whether any player building with the needed piece's BuildingID stands
 * within neededBuildingPieceRange.
 */
using UnityEngine;
using Fusion;
using System.Linq;

public sealed class RadioStation : MonoBehaviour, IInteractable
{
    [SerializeField]
    private BuildingPiece neededBuildingPiece;
    [SerializeField]
    private float neededBuildingPieceRange = 30;

    private WireComponent M_WireComponent;

    private void OnEnable()
    {
        M_WireComponent = GetComponent<WireComponent>();
        Mainframe.code.RadioSystem.ActiveRadioStationCount++;
    }

    private void OnDisable()
    {
        Mainframe.code.RadioSystem.ActiveRadioStationCount--;
    }

    public void Interact()
    {
        if (!CheckPowerSource() && M_WireComponent)
        {
            Global.code.uiCombat.AddHint(GetComponent<BuildingPiece>().DisplayName + Global.code.Player.MyBuildController.NoPowerSourceHint.GetLocalizedString(), Color.red, -99);
            return;
        }

        bool isFindNeededBuildingPiece = Global.code.PlayerBuildings
            .Where(b => b.BuildingID == neededBuildingPiece.BuildingID)
            .Any(p => Vector3.Distance(p.transform.position, transform.position) <= neededBuildingPieceRange);

        Global.code.uiRadio.Open(isFindNeededBuildingPiece);
    }

    public System.Nullable<PlayerRef> CurrentInteractingPlayerConnectionID 
    { 
        get
        {
            return null;
        }

        set
        {

        }
    }

    private bool CheckPowerSource()
    {
        // Power comes only through the first connection, which must have an electric generator
        // that is switched on; other connections are not checked.
        if (M_WireComponent.connections.Count > 0 && M_WireComponent.connections[0].M_ElectricGenerator && M_WireComponent.connections[0].M_ElectricGenerator.isOn)
        {
            return true;
        }
        return false;
    }
}
