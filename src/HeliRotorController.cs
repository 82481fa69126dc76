using UnityEngine;

/// <summary>
/// Spins a rotor (helicopter blades, the swimmer's propeller). On a helicopter the speed follows
/// its RPM; otherwise it eases toward a fixed speed while on and back to rest while off.
/// </summary>
public class HeliRotorController : MonoBehaviour
{
    [SerializeField] private Vector3 rotationAxis = Vector3.up;
    [SerializeField] private float maxDegreesPerSecond = 1440f;
    [SerializeField] private float acceleration = 1f;

    private bool _isOn;
    private HelicopterController _helicopter;
    private float _speed;

    public void SetRotor(bool isOn, HelicopterController helicopter = null)
    {
        _isOn = isOn;
        _helicopter = helicopter;
    }

    private void Update()
    {
        float target;
        if (_helicopter)
            target = maxDegreesPerSecond * Mathf.Clamp01(_helicopter.RPM / _helicopter.ascentRPM);
        else
            target = _isOn ? maxDegreesPerSecond : 0f;

        _speed = Mathf.Lerp(_speed, target, acceleration * Time.deltaTime);
        if (_speed > 0.01f)
            transform.Rotate(rotationAxis, _speed * Time.deltaTime, Space.Self);
    }
}
