/*
 * Component whose Use method has an empty body and does nothing when called.
 */
using UnityEngine;

public class Medkit : MonoBehaviour
{
    public void Use()
    {

    }
}
