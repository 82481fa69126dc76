using UnityEngine;

//Requirements:
//In the collider add a tag 'Player' as collider
//If so, you can open by interacting with 'F' or set the key in the script


public partial class Hinged_Doors : MonoBehaviour
{
    public GameObject door;
    public float speed;
    [Range(90f, 170f)]
    public float openingDegrees;
    public bool invertRotation;

    public bool Locked;
    public bool open;
    Quaternion targetRotation;


    /// <summary>
    /// Needs a collider tagged Player inside this trigger; Locked stops toggling, but a moving door
    /// still finishes.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (Input.GetKeyDown (KeyCode.F)&&(Locked == false))    
            {
                if (open == false)
                { open = true; }
                else
                { open = false; }
            }
        }
    }

    void Update()
    {
        int invert = invertRotation ? -1 : 1;
        if (open)
        {
            targetRotation = Quaternion.AngleAxis(openingDegrees * invert, Vector3.up);
            // Each frame covers a speed*deltaTime share of the remaining angle, so the swing slows
            // near the target.
            door.transform.localRotation = Quaternion.Slerp(door.transform.localRotation, targetRotation, speed * Time.deltaTime);
        }
        else
        {
            targetRotation = Quaternion.Euler(0, 0, 0);
            door.transform.localRotation = Quaternion.Slerp(door.transform.localRotation, targetRotation, speed * Time.deltaTime);
        }
    }
}
