/*
 * A breakable world object that yields loot when chopped with a matching tool. On Start it
 * registers in the scene's scavengeable list and pre-rolls a shuffled drop list, whose length sets
 * how many matching hits it takes. Each such hit gives the player the next item in that list, and
 * the last one calls Break, which raises a global destroy event. Reset undoes a break and rolls
 * new loot. Explode plays effects, then either runs the exploder or just deactivates the object.
 */
using System.Collections.Generic;
using System.Linq;
using ES3Internal;
using Exploder.Utils;
using FIMSpace.Jiggling;
using UnityEngine;

public sealed class Scavengeable : MonoBehaviour, IInteractionIndicator
{
    public string Name;
    public List<PossibleItem> PossibleItems = new List<PossibleItem>();
    public List<Item> generatedDropItems = new List<Item>();
    public int clothesChance;
    public int decorationChance;
    public int specialLootsChance;
    public int itemsLevel;
    public int ChopAmount;
    public Transform fxDestroy;
    public Transform fxCutTree;
    public AudioClip sndBreak;
    public AudioClip[] sndChop;
    public bool acceptBlade;
    public bool acceptPickaxe;
    public bool isChopped;
    [HideInInspector] public int nextItemIndex;

    private void Start()
    {
        if (!WorldScene.code) return;
        WorldScene.code.worldScavengables.AddIfNotContains(this);
        GenerateDropItems();
    }

    private void GenerateDropItems()
    {
        itemsLevel = Global.code.Player.GetCurrentLocationLevel();
        // Each possible item is kept with its probability and added repeatedly. Entries reference
        // the item prefabs and are only instantiated when chopped.
        if (PossibleItems.Count > 0)
            foreach (var possibleItem in PossibleItems.Where(possibleItem =>
            {
                return Random.value < possibleItem.probability;
            }))
            {
                for (int i = 0; i < Random.Range(possibleItem.minCount, possibleItem.maxCount + 1); i++)
                    generatedDropItems.Add(possibleItem.item.GetComponent<Item>());
            }
        // Chances are percentages: Random.Range(0, 100) yields 0 to 99, so 30 gives 30 percent
        // odds, 100 always drops and 0 never does.
        if (Random.Range(0, 100) < clothesChance)
        {
            Transform clothes = RM.code.allClothes.items[Random.Range(0, RM.code.allClothes.items.Count)];
            generatedDropItems.Add(clothes.GetComponent<Item>());
        }
        if (Random.Range(0, 100) < decorationChance)
        {
            Transform clothes = RM.code.allDecorationItems.items[Random.Range(0, RM.code.allDecorationItems.items.Count)];
            generatedDropItems.Add(clothes.GetComponent<Item>());
        }
        if (Random.Range(0, 100) < specialLootsChance)
        {
            Transform clothes = RM.code.allSpecialLoots.items[Random.Range(0, RM.code.allSpecialLoots.items.Count)];
            generatedDropItems.Add(clothes.GetComponent<Item>());
        }
        // Shuffling randomizes drop order, and one matching hit is needed per generated item, e.g.
        // three items take three hits.
        generatedDropItems.Shuffle();
        ChopAmount = generatedDropItems.Count;
    }

    public void Chop(Vector3 chopPosition, PlayerMeleeWeaponProcessor processor)
    {
        // An object with no hits left ignores further chops entirely, including sound and effects.
        if (ChopAmount <= 0) return;
        bool hitItemExist = false;
        // Only a blade on a blade-accepting object or a pickaxe on a pickaxe-accepting one counts.
        // Other hits still play sound, effects, jiggle and camera shake.
        if (acceptBlade && processor.isBlade)
            hitItemExist = true;
        if (acceptPickaxe && processor.isPickaxe)
            hitItemExist = true;
        if (hitItemExist)
        {
            ChopAmount--;
            if (nextItemIndex < generatedDropItems.Count)
            {
                Transform itemToDrop = Utility.Instantiate(generatedDropItems[nextItemIndex].transform);
                // Each hit yields a single unit of the item.
                itemToDrop.GetComponent<Item>().Amount = 1;
                Global.code.Player.playerStorage.AddItem(itemToDrop, true);
            }

            nextItemIndex++;
        }
        if (sndChop.Length > 0)
            sndChop[UnityEngine.Random.Range(0, sndChop.Length)]
                .PlayClipAt(transform.position, 1, 1, 5, 15, 2);
        Ballistics.PoolingManager.instance.Get(fxCutTree.gameObject, chopPosition, 2).transform.forward = -RPGCamera.code.transform.forward;
        if (GetComponent<FJiggling_Simple>())
            GetComponent<FJiggling_Simple>().StartJiggle();
        if (ChopAmount <= 0)
            Break();
        StartCoroutine(RPGCamera.code.MeleeHitLeft(3f));
    }

    public void Break()
    {
        // The isChopped flag keeps a repeated Break from decrementing the parent spawner's count
        // twice.
        if (isChopped) return;
        GetComponent<Collider>().enabled = false;
        if (transform.parent && transform.parent.GetComponent<ItemSpawner>())
            transform.parent.GetComponent<ItemSpawner>().Amount--;
        isChopped = true;
        Mainframe.code.CreateGlobalEventDestroyWorldObject(transform);
    }

    public void Reset()
    {
        // Removes this object's save reference from the global destroyed-objects list, then
        // reverses each step of Break before rolling new loot.
        var referent = ES3ReferenceMgrBase.Current.Get(transform);
        if (Mainframe.code.M_GlobalData.DestroyObjects.Contains(referent))
            Mainframe.code.M_GlobalData.DestroyObjects.Remove(referent);
        ChopAmount = 0;
        nextItemIndex = 0;
        generatedDropItems.Clear();
        GetComponent<Collider>().enabled = true;
        if (transform.parent && transform.parent.GetComponent<ItemSpawner>())
            transform.parent.GetComponent<ItemSpawner>().Amount++;
        isChopped = false;
        GenerateDropItems();
        // The true argument includes inactive children, so every child object is reactivated.
        var allChildrenTransform = GetComponentsInChildren<Transform>(true);
        foreach (var child in allChildrenTransform)
            child.gameObject.SetActive(true);
        gameObject.SetActive(true);
    }

    public void Explode(bool needToExplode)
    {
        if (fxDestroy)
            Ballistics.PoolingManager.instance.Get(fxDestroy.gameObject, transform.position, 2);
        if (sndBreak)
            sndBreak.PlayClipAt(transform.position, 1, 1, 5, 15, 2);

        // With needToExplode, the exploder is moved to this object and fragments it. Otherwise the
        // object is only deactivated, not destroyed.
        if (needToExplode)
        {
            var exploder = ExploderSingleton.Instance;
            exploder.transform.position = transform.position;
            exploder.ExplodeObject(gameObject);
        }
        else 
            DestroyEntity();
    }

    private void DestroyEntity()
    {
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        if (WorldScene.code)
            WorldScene.code.worldScavengables.Remove(this);
    }

    public InteractionIndicator InteractionIndicator
    {
        get
        {
            // Any pickaxe-accepting object gets the pickaxe indicator, blade-only objects get the
            // axe indicator, and objects accepting neither return null. Each read instantiates a
            // new indicator.
            if (acceptPickaxe && acceptBlade) return Utility.Instantiate(RM.code.PickAxeInteractionIndicator);
            if (acceptPickaxe && !acceptBlade) return Utility.Instantiate(RM.code.PickAxeInteractionIndicator);
            if (acceptBlade && !acceptPickaxe) return Utility.Instantiate(RM.code.AxeInteractionIndicator);
            return null;
        }
    }
}
