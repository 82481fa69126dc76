/*
 * Sets the emission colour of one material on a renderer every frame, either at a fixed strength
 * or pulsing between zero and that strength.
 */
using UnityEngine;
using UnityEngine.Serialization;

public sealed class Emission_Controller: MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("renderer")] private Renderer targetRenderer;
    public Color emissionColor;

    
    public float emissionStrength;

    public int materialIndex;
    
    //Used to oscillate the glow if wanted
    public bool pulse;
    public float pulseOscillation = 1f;
    
    private Color _finalColor;
    /// <summary>
    /// The property ID is looked up once and shared by every instance.
    /// </summary>
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    void Update()
    {
        var material = targetRenderer.materials[materialIndex];
        
        float strength;
        if (pulse)
        {
            // PingPong bounces between 0 and emissionStrength, e.g. strength 2 with oscillation 1
            // gives 0 at t=0, 2 at t=2 and 0 again at t=4.
            strength = Mathf.PingPong(Time.time * pulseOscillation, emissionStrength);
        }
        else
        {
            strength = emissionStrength;
        }
        
        _finalColor = strength * emissionColor;

        material.SetColor(EmissionColor, _finalColor);
    }
}
