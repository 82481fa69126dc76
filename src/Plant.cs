/*
 * A gatherable plant. Interacting swaps the fruit model for the barren one, removes its
 * Interaction so it cannot be gathered again, and gives the player randomly rolled items.
 */
using System.Collections.Generic;
using UnityEngine;

public class Plant : MonoBehaviour
{
    public GameObject fruitModel;
    public GameObject barrenModel;
    public List<PossibleItem> PossibleItems = new List<PossibleItem>();
    public bool destroyIfBarren;
    public AudioClip sndGather;

    private void Start()
    {
        if (fruitModel) fruitModel.SetActive(true);
        if (barrenModel) barrenModel.SetActive(false);
    }

    public void Interact()
    {
        if (fruitModel) fruitModel.SetActive(false);
        if (barrenModel) barrenModel.SetActive(true);
        Destroy(GetComponent<Interaction>());
        for (var i = 0; i < PossibleItems.Count; i++)
            if (PossibleItems[i].probability > Random.Range(0, 1f))
            {
                Transform itemToDrop = PossibleItems[i].item;
                // Each entry drops with its probability. The +1 makes maxCount inclusive because
                // integer Random.Range excludes its upper bound, so 1 and 3 give 1 to 3.
                int amountToDrop = Random.Range(PossibleItems[i].minCount, PossibleItems[i].maxCount + 1);
                if (itemToDrop)
                {
                        // One instance carries the whole rolled amount as its stack size.
                        itemToDrop = Utility.Instantiate(itemToDrop);
                        itemToDrop.position = transform.position;
                        itemToDrop.GetComponent<Item>().Amount = amountToDrop;
                        Global.code.Player.playerStorage.AddItem(itemToDrop, true);
                }
            }
        if (destroyIfBarren) Destroy(gameObject);
        if (sndGather) RM.code.PlayOneShot(sndGather, Random.Range(0.9f, 1.1f));
    }
}
