/*
 * Attaches a clothing model to a player dummy, picking the male or female variant. Skinned
 * clothing has each mesh's bones rebound by name onto the dummy's skeleton and is reparented
 * there. Unskinned clothing is itself pinned to the dummy's head locator and frozen.
 */
using UnityEngine;

public class Clothes : MonoBehaviour
{
    public bool hideHair;
    public bool notSkinned;
    public bool isHighHeels;
    public Transform male;
    public Transform female;

    /// <summary>
    /// After mounting, the variant models sit under the dummy rather than under this object, so
    /// they are destroyed explicitly here.
    /// </summary>
    private void OnDestroy()
    {
        if (male) Destroy(male.gameObject);
        if (female) Destroy(female.gameObject);
    }

    public void MountClothing(PlayerDummy dummy, bool isFemale)
    {
        gameObject.SetActive(true);
        if (isFemale)
        {
            if (female)
            {
                Mount(female, dummy.transform);
            }
        }
        else
        {
            if (male)
            {
                Mount(male, dummy.transform);
            }
        }
    }

    private void Mount(Transform original, Transform target)
    {
        if (!notSkinned)
        {
            // Bones are matched purely by name: a slot whose original bone is missing, or has no
            // same-named bone on the target, stays null. The root bone moves over when its name
            // matches.
            var targetBones = target.GetComponentsInChildren<Transform>();
            var originalMeshes = original.GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var originalMesh in originalMeshes)
            {
                var newBones = new Transform[originalMesh.bones.Length];
                for (int i = 0; i < originalMesh.bones.Length; i++)
                    foreach (var targetBone in targetBones)
                        if (originalMesh.bones[i] && originalMesh.bones[i].name == targetBone.name)
                        {
                            newBones[i] = targetBone;
                            if (targetBone.name == originalMesh.rootBone.name)
                                originalMesh.rootBone = targetBone;
                            break;
                        }
                originalMesh.bones = newBones;
            }
            original.SetParent(target);
            if (isHighHeels)
            {
                target.GetComponent<Animator>().avatar = target.GetComponent<PlayerDummy>().avatarHighHeels;
            }
            // The mesh now uses the dummy's bones, so the clothing's own root child is removed.
            if (original.Find("root")) Destroy(original.Find("root").gameObject);
        }
        else
        {
            // Unskinned items move this whole object, not the variant, onto the head locator at
            // zero offset, with physics, outline and interaction turned off.
            transform.SetParent(target.GetComponent<PlayerDummy>().headLocator);
            transform.localEulerAngles = Vector3.zero;
            transform.localPosition = Vector3.zero;
            transform.GetComponent<Rigidbody>().isKinematic = true;
            if (transform.GetComponent<Outline>()) transform.GetComponent<Outline>().enabled = false;
            if (transform.GetComponent<Interaction>()) transform.GetComponent<Interaction>().enabled = false;
        }
    }
}
