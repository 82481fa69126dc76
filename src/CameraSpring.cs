using UnityEngine;

/// <summary>
/// Recoil kick on a weapon camera: each shot tilts the camera by the kick, and the spring eases it
/// back to where it rested.
/// </summary>
public class CameraSpring : MonoBehaviour
{
    [SerializeField] private float frequence = 25f;
    [SerializeField] private float damp = 15f;
    [SerializeField] private Vector3 kick = new Vector3(-2f, 0f, 0f);

    private CameraSpringUtility _spring;
    private Quaternion _restRotation;

    private void Awake()
    {
        _spring = new CameraSpringUtility(frequence, damp);
        _restRotation = transform.localRotation;
    }

    public void StartCameraSpring()
    {
        _spring.Values += kick;
    }

    private void LateUpdate()
    {
        _spring.UpdateSpring(Vector3.zero, Time.deltaTime);
        transform.localRotation = _restRotation * Quaternion.Euler(_spring.Values);
    }
}
