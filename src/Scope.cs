/*
 * Holds zoom offsets on three axes and a field of view that defaults to 60.
 */
using UnityEngine;


public class Scope : MonoBehaviour
{
    public float zoomX;
    public float zoomY;
    public float zoomZ;
    public float fov = 60;
}
