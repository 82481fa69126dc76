/*
 * Flies a crossbow bolt nose-first. On its first collision it spawns an impact effect, damages any
 * building piece it hit, and then sticks in place.
 */
using UnityEngine;
using Ballistics;

public class CrossbowBolt : MonoBehaviour
{
    Rigidbody rigid;
    public float damage;

    private void Awake()
    {
        rigid = GetComponent<Rigidbody>();
    }

    void Update()
    {
        transform.forward = rigid.velocity;
    }

    void OnCollisionEnter(Collision col)
    {
        print("Crossbow Bot hit " + col.collider.name);

        // The impact effect comes from the hit object's ballistic material, falling back to the
        // default material. It faces out along the first contact's normal.
        if (col.collider.GetComponent<BallisticObject>())
        {
            Instantiate(col.collider.GetComponent<BallisticObject>().ballisticMaterial.impactObject.transform,
                col.contacts[0].point, Quaternion.identity).forward = col.contacts[0].normal;
        }
        else
        if (col.collider.GetComponent<LivingBallisticObject>())
        {
            Instantiate(col.collider.GetComponent<LivingBallisticObject>().ballisticMaterial.impactObject.transform, col.contacts[0].point,
                Quaternion.identity).forward = col.contacts[0].normal;
        }
        else
        {
            Instantiate(Global.code.bulletHandler.GetSettings().DefaultBallisticMaterial.impactObject.transform, col.contacts[0].point,
                Quaternion.identity).forward = col.contacts[0].normal;
        }

        if (col.collider.GetComponent<BuildingPiece>())
        {
            // Damage is applied as a negative durability change credited to the local network
            // player.
            col.collider.GetComponent<BuildingPiece>().ChangeDurability(-damage, Mainframe.code.GlobalNetworkingHelper.InstantiatedNetworkRunner.LocalPlayer, false, default);
        }

        // Freezing the body, disabling the collider and removing only this script leave the bolt
        // embedded where it hit.
        rigid.isKinematic = true;
        GetComponent<Collider>().enabled = false;
        Destroy(this);
    }
}
