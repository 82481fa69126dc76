/*
 * Holds steering-wheel settings such as the rigidbody, wheel transform, angle limit, speeds and
 * audio, turns a -1/0/1 direction into a signed rotation speed through RotateSW, and converts
 * 0..360 Euler angles to signed form with CheckAngle.
 */
using UnityEngine;
using Fusion;
public class SteeringWheel : NetworkBehaviour
{

    public Rigidbody ForceObj;
    public Transform SteeringWheelObj;
    public float MaxRotationAngle;
    public float RotateSpeed;
    public float RealRotateSpeed;
    public float ForceRadio;
    public AudioSource M_AudioSource;
    Interaction interaction;
    bool isOperating;
    float zValue;
    /// <summary>
    /// -1 selects -RotateSpeed, 1 selects RotateSpeed and 0 stops; other values leave
    /// RealRotateSpeed unchanged.
    /// </summary>
    public void RotateSW(int index)
    {
        if (index == -1)
        {
            RealRotateSpeed = -RotateSpeed;
        }
        else if (index == 0)
        {
            RealRotateSpeed = 0;
        }
        else if (index == 1)
        {
            RealRotateSpeed = RotateSpeed;
        }
    }
    void Update()
    {

    }

    private void ChangeRotation(Quaternion quaternion, float _zValue)
    {
    }
    
    public float CheckAngle(float value)
    {
        float angle = value - 180;
        if (angle > 0)
        {
            return angle - 180;
        }
        return angle + 180;
    }
}
