/*
 * Shows the lab's fuel level as a plane at 0 to 0.8 local height that is hidden when empty, and
 * passes fuel taking on to the lab.
 */
using UnityEngine;

public class OilBarrel : MonoBehaviour
{
    public BioFuelLab M_BioFuelLab;
    Interaction _interaction;
    public Transform FuelPlane;
    private void Awake() 
    {
        _interaction = GetComponent<Interaction>();
    }
    public void OnFuelAmountChanged()
    {
        FuelPlane.gameObject.SetActive(M_BioFuelLab.FuelAmount > 0 ? true:false);

        FuelPlane.localPosition = new Vector3(FuelPlane.localPosition.x,0.8f * (M_BioFuelLab.FuelAmount / M_BioFuelLab.fuelCapacity),FuelPlane.localPosition.z);

        _interaction.RefreshDisplay();
    }

    public void TakeFuel()
    {
        M_BioFuelLab.TakeFuel();
    }
}
