/*
 * Each frame, pushes the four crosshair arms out from the center by a gap that grows with the
 * player's inaccuracy and recoil. With no weapon in hand it returns early and the arms keep their
 * last offsets.
 */
using UnityEngine;

public class Crosshair : MonoBehaviour
{
    public RectTransform Left;
    public RectTransform Right;
    public RectTransform Up;
    public RectTransform Down;
    public float value = 0.5f;
    public bool isWalkingCrosshair;

    void Update()
    {
        if (!Global.code.Player.weaponInHand)
        {
            return;
        }

        // The base gap is 25 plus weighted spread: inaccuracy 1 and shakeness 0.5 give 25 + 15 +
        // 22.5 = 62.5 local units per arm.
        value = 25 + (Global.code.Player.finalInaccuracy * 15) + (Global.code.Player.finalRecoilShakeness * 45);
        Left.transform.localPosition = new Vector3(-value, Left.transform.localPosition.y, Left.transform.localPosition.z);
        Right.transform.localPosition = new Vector3(value, Right.transform.localPosition.y, Right.transform.localPosition.z);
        Up.transform.localPosition = new Vector3(Up.transform.localPosition.x, value, Up.transform.localPosition.z);
        Down.transform.localPosition = new Vector3(Down.transform.localPosition.x, -value, Down.transform.localPosition.z);
    }
}
