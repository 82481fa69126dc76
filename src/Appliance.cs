/*
 * Holds one flag recording whether the appliance has a battery.
 */
using UnityEngine;

public class Appliance : MonoBehaviour
{
    public bool HaveBattery;
}
