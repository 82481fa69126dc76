/*
 * Camera component that exposes itself through the static field code and runs short rotation
 * shakes as coroutines. Awake and OnEnable both reassign code, so the most recently awakened or
 * enabled camera wins. Each shake adds random offsets to the local euler angles over 15 frames,
 * halving the amplitude every frame. xBias starts at 2 and LateUpdate eases it toward 0 each
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class RPGCamera : MonoBehaviour
{
    public static RPGCamera code;
    public Transform muzzleLocator;
    public Transform myTransform;
    public Transform aimpoint;
    public float xBias;
    public Blur blur;
    public FrostEffect frostEffect;
    public CameraFilterPack_AAA_WaterDropPro waterDropPro;
    public Camera cam;
    public CameraControl M_CameraControl;

    public void Awake()
    {
        cam = GetComponent<Camera>();
        M_CameraControl = GetComponent<CameraControl>();
        code = this;
        myTransform = transform;
        // Initial value that LateUpdate then decays toward 0.
        xBias = 2;

        //Disable Default PostProcessing Script
        blur.enabled = false;
        frostEffect.enabled = true;

        //Enable Bleed Effect
        GetComponent<BleedBehavior>().enabled = true;
    }

    public void OnEnable()
    {
        code = this;
        myTransform = transform;
    }

    public void CS()
    {
    }

    public IEnumerator Shake(float _shake)
    {
        var shake = _shake;
        // With shake 0.2 the per-frame amplitudes are 0.2, 0.1, 0.05 and so on, so the total drift
        // stays under 0.4 degrees. The pitch offset is drawn between 0 and -shake. Nothing here
        // restores the angles afterwards.
        for (var i = 0; i < 15; i++)
        {
            var _euler = transform.localEulerAngles;

            _euler.x += Random.Range(0.0f, -shake);
            _euler.y += Random.Range(-shake, shake);

            transform.localEulerAngles = _euler;
            shake *= 0.5f;
            yield return null;
        }
    }

    public IEnumerator ExplosionEffect(float intensity)
    {
        for (var i = 0; i < 2; i++)
        {
            // Starts two overlapping shakes 0.05 s apart. With intensity 1 they begin at
            // amplitudes 10 and 5.
            StartCoroutine(Shake(intensity * 10 - i * intensity * 5));
            yield return new WaitForSeconds(0.05f);
        }
    }

    public void HitScreenEffect(float intensity)
    {
        // Scales down sharply: intensity 50 gives a starting amplitude of 1.
        StartCoroutine(Shake(intensity * 0.02f));
    }

    public IEnumerator MeleeHitLeft(float _shake)
    {
        // When camera shake is disabled in the settings, the coroutine ends at once. Yaw offsets
        // range over twice the amplitude.
        if (Mainframe.code.SettingManager.EnableCameraShake)
        {
            var shake = _shake;
            for (var i = 0; i < 15; i++)
            {
                var _euler = transform.localEulerAngles;

                _euler.x += Random.Range(shake, -shake);
                _euler.y += Random.Range(-shake * 2, shake * 2);

                transform.localEulerAngles = _euler;
                shake *= 0.5f;
                yield return null;
            }
        }
    }

    public void LateUpdate()
    {
        // Exponential approach to 0: at 0.02 s per frame, t is 0.1, so xBias goes from 2 to 1.8.
        xBias = Mathf.Lerp(xBias, 0, Time.deltaTime * 5);
    }
}
