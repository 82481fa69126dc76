/*
 * Eases Values toward a target with lag: each UpdateSpring step moves Values against _dampValues,
 * which itself trails the offset of Values from the target.
 */
using UnityEngine;

public partial class CameraSpringUtility
{
    private float _frequence;
    private float _damp;
    private Vector3 _dampValues;
    public Vector3 Values;
    public CameraSpringUtility(float frequence,float damp) 
    {
        _frequence = frequence;
        _damp = damp;
    }
    public void UpdateSpring(Vector3 target,float deltalTime) 
    {
        Values -= deltalTime * _frequence * _dampValues;
        _dampValues = Vector3.Lerp(_dampValues, Values - target, _damp * deltalTime);
    }
}
