/*
 * Flies a rigidbody drone from player input while its camera object is active. Move axes push it
 * along the camera's yaw heading, the lean inputs push it up or down, and holding the right mouse
 * button narrows the field of view. TurnOn shows the drone and its camera. TurnOff only hides the
 * camera, which is enough to make Update return before applying input.
 */
using UnityEngine;

public class Drone : MonoBehaviour
{
    public Rigidbody rigid;
    public Transform cameraTransform;
    public Camera cam;
    public Transform forwardTransform;
    public float force = 2;
    public float targetFOV;
    public bool ison;
    public AudioClip sndZoomin;
    public Transform marker;
    
    private void Awake() {
        marker.gameObject.SetActive(false);
        rigid = GetComponent<Rigidbody>();

        InvokeRepeating("Turbulance", 1f, 1f);

        cam = cameraTransform.GetComponent<Camera>();
    }

    private void Turbulance() {

    }

    private void Update() {

        if (!cameraTransform.gameObject.activeSelf) {
            return;
        }

        rigid.AddForce(forwardTransform.right * InputManager.Instance.MoveX * force);
        rigid.AddForce(forwardTransform.forward * InputManager.Instance.MoveY * force);

        if (InputManager.Instance.LeanRightHold) {
            rigid.AddForce(Vector3.up * force);
        }
        if (InputManager.Instance.LeanLeftHold) {
            rigid.AddForce(-Vector3.up * force);
        }

        forwardTransform.forward = cameraTransform.forward;
        // Keeping only yaw stops camera pitch from tilting forward thrust toward the ground or
        // sky.
        forwardTransform.localEulerAngles = new Vector3(0, forwardTransform.localEulerAngles.y, 0);

        if (Input.GetMouseButton(1)) {
            targetFOV = 25;
        } else {
            targetFOV = 55;
        }
        // The factor of five times the frame time closes about 8% of the field-of-view gap per
        // frame at 60 fps.
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFOV, Time.deltaTime * 5);

    }

    public void TurnOn() {
        ison = true;
        gameObject.SetActive(true);
        cameraTransform.gameObject.SetActive(true);
    }
    public void TurnOff() {
        ison = false;
        cameraTransform.gameObject.SetActive(false);
    }
}
