/*
 * Displays a horizontal and a vertical map coordinate as whole numbers in two text fields.
 */
using TMPro;
using UnityEngine;

public sealed class UIMapLocationInfoIndicator : MonoBehaviour
{
    [Header("Coordinates")]
    [SerializeField] private TextMeshProUGUI tmpHorizontalCoordinate;
    [SerializeField] private TextMeshProUGUI tmpVerticalCoordinate;

    public void SetCoordinates(float horizontal, float vertical)
    {
        // Casting to int truncates toward zero, so 12.9 shows "12" and -3.7 shows "-3".
        tmpHorizontalCoordinate.text = ((int)horizontal).ToString();
        tmpVerticalCoordinate.text = ((int)vertical).ToString();
    }
}
