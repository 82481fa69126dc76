/*
 * Runs a lootable container backed by a Storage component. The first Interact after closing plays
 * the open feedback and fills the storage once through GenerateLoots, using the player's location
 * level. It then opens the inventory UI on that storage. CloseChest clears the open flag; if the
 * storage is empty, it disables interaction, swaps to the empty model, raises a global destroy
 * event and 0.1 seconds later shatters or deactivates the chest. Reset undoes that and clears both
 * flags, so loot rolls again on the next open.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ES3Internal;

[SelectionBase]
public sealed class Chest : MonoBehaviour
{
    public AudioClip sndOpen;
    public AudioClip sndClose;

    public AudioSource InteractionSoorce;

    public string animOpen;
    public string animClose;

    public GameObject fullModel;
    public GameObject emptyModel;

    public List<PossibleItem> PossibleItems = new List<PossibleItem>();

    [SerializeField]
    private int storageCapacity = 30;

    private Storage _storage;

    public bool explodeAfterEmpty;

    public int itemsLevel;

    public int blueprintsChance;

    public int furnitureBlueprintsAmount = 1;
    public int furnitureBlueprintsChance;

    public int brokenArmorsChance;

    public int brokenWeaponsChance;

    public int specialLootsAmount = 1;
    public int specialLootsChance;
    public int clothesAmount = 1;
    public int clothesChance;
    public int decorationItemsAmount = 1;
    public int decorationItemsChance;
    public int foodsAmount = 1;
    public int foodsChance;

    public Character character;

    public bool opened;
    private bool lootGenerated;

    private void Awake()
    {
        _storage = GetComponent<Storage>();
        // Storage must be sized here before any loot or UI uses it, and a Storage component on the
        // same object is required.
        _storage.Init(storageCapacity);
        if (fullModel)
            fullModel.SetActive(true);
        if (emptyModel)
            emptyModel.SetActive(false);
    }

    public void Interact()
    {
        if (!opened)
        {
            // Set before GenerateLoots, which filters blueprints and broken gear by this level.
            itemsLevel = Global.code.Player.GetCurrentLocationLevel();
            PlayAudioAtPos.PlayClipAt(sndOpen, transform.position);
            if (animOpen != "") GetComponent<Animation>().Play(animOpen);
            opened = true;

            GenerateLoots();

            Global.code.uiInventory.Open(_storage);

            if (GetComponent<Treasure>())
            {
                RM.code.PlayOneShot(RM.code.sndTreasureFound);
                Global.code.uiCombat.AddHint("Treasure Found", Color.white, -99);
                GetComponent<Treasure>().isFound = true;
            }

            print("open storage ");
        }

        // Runs on every interaction, including when the chest is already open.
        if (character) character.CheckLoot = true;
    }

    private void GenerateLoots()
    {
        // Returning before lootGenerated is set lets a later open retry once global data is valid.
        if (!GlobalDataHelper.IsGlobalDataValid()) return;
        if (!lootGenerated)
        {
            lootGenerated = true;

            // Blueprint
            if (Random.Range(0, 100) < blueprintsChance)
            {
                // Reached when Random.Range(0, 100), which returns 0 to 99, falls below
                // blueprintsChance: a chance of 30 passes on 30 of 100 values, 0 never passes and
                // 100 always does.
                var loots = RM.code.GetItemsByLevel( RM.code.allBlueprints.items, itemsLevel);
                var addible = new List<Transform>();
                // Only blueprints the global data does not already record are offered; if all are
                // known, nothing is added.
                foreach (var loot in loots)
                    if (GlobalDataHelper.IsGlobalDataValid() &&
                        !Mainframe.code.M_GlobalData.HasBlueprint(loot.GetComponent<Item>().ItemID))
                        addible.Add(loot);
                if (addible.Count > 0)
                {
                    var loot = addible[Random.Range(0, addible.Count)];
                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = 1;
                    // Marked rare, as furniture blueprints are below; broken gear and the other
                    // groups are not.
                    loot.GetComponent<Item>().rare = true;
                    _storage.AddItem(loot);
                }
            }

            // furnitureBlueprintsAmount
            for (var i = 0; i < furnitureBlueprintsAmount; i++)
                if (Random.Range(0, 100) < furnitureBlueprintsChance)
                {
                    // Each of the furnitureBlueprintsAmount passes rolls on its own: an amount of
                    // 2 at 50 percent yields zero, one or two blueprints, with the known-blueprint
                    // filter applied each time.
                    var loots =  RM.code.GetItemsByLevel(RM.code.allDecorationBlueprints.items, itemsLevel);
                    var addible = new List<Transform>();
                    foreach (var loot in loots)
                        if (GlobalDataHelper.IsGlobalDataValid() &&
                            !Mainframe.code.M_GlobalData.HasBlueprint(loot.GetComponent<Item>().ItemID))
                            addible.Add(loot);
                    if (addible.Count > 0)
                    {
                        var loot = addible[Random.Range(0, addible.Count)];
                        loot = Utility.Instantiate(loot, null);
                        loot.GetComponent<Item>().Amount = 1;
                        loot.GetComponent<Item>().rare = true;
                        _storage.AddItem(loot);
                    }
                }

            // Broken Weapons
            if (Random.Range(0, 100) < brokenWeaponsChance)
            {
                // Broken weapons and armors are picked from the level-filtered list; an empty list
                // adds nothing.
                var loots =  RM.code.GetItemsByLevel(RM.code.allBrokenWeapons.items, itemsLevel);
                if (loots.Count > 0)
                {
                    var loot = loots[ Random.Range(0, loots.Count)];

                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = 1;
                    _storage.AddItem(loot);
                }
            }

            // Broken Armors
            if (Random.Range(0, 100) < brokenArmorsChance)
            {
                var loots =  RM.code.GetItemsByLevel(RM.code.allBrokenArmors.items, itemsLevel);
                if (loots.Count > 0)
                {
                    var loot = loots[Random.Range(0, loots.Count)];

                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = 1;
                    _storage.AddItem(loot);
                }
            }

            // SpecialLoots
            for (var i = 0; i < specialLootsAmount; i++)
                if (Random.Range(0, 100) < specialLootsChance)
                {
                    // Special loots, clothes and decoration items are drawn from the full lists
                    // with no level filter.
                    var loot = RM.code.allSpecialLoots.items[Random.Range(0, RM.code.allSpecialLoots.items.Count)];
                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = 1;
                    _storage.AddItem(loot);
                }

            // Clothes
            for (var i = 0; i < clothesAmount; i++)
                if (Random.Range(0, 100) < clothesChance)
                {
                    var loot = RM.code.allClothes.items[Random.Range(0, RM.code.allClothes.items.Count)];
                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = 1;
                    _storage.AddItem(loot);
                }

            // DecorationItems
            for (var i = 0; i < decorationItemsAmount; i++)
                if (Random.Range(0, 100) < decorationItemsChance)
                {
                    var loot = RM.code.allDecorationItems.items[Random.Range(0, RM.code.allDecorationItems.items.Count)];
                    loot = Utility.Instantiate(loot, null);
                    loot.GetComponent<Item>().Amount = 1;
                    _storage.AddItem(loot);
                }


            for (int i = 0; i < PossibleItems.Count; i++)
            {
                // probability is compared with a float from 0 to 1, so 0.25 passes about a quarter
                // of the time.
                if (PossibleItems[i].probability > Random.Range(0f, 1f))
                {
                    Transform drops = PossibleItems[i].item;
                    // The integer Range excludes its upper bound, hence the +1: minCount 1 and
                    // maxCount 3 gives 1, 2 or 3 copies, each added as a separate item of amount
                    // 1.
                    var amount = Random.Range(PossibleItems[i].minCount, PossibleItems[i].maxCount + 1);
                    if (drops)
                    {
                        for (int j = 0; j < amount; j++)
                        {
                            var dropItem = Utility.Instantiate(drops, null);
                            dropItem.position = transform.position;
                            dropItem.GetComponent<Item>().Amount = 1;
                            _storage.AddItem(dropItem);
                        }
                    }
                }
            }
        }
    }

    public void CloseChest()
    {
        // Clearing opened lets the next Interact play the open feedback again; loot stays, because
        // lootGenerated is still set.
        opened = false;
        PlayAudioAtPos.PlayClipAt(sndClose, transform.position);
        if (animClose != "") GetComponent<Animation>().Play(animClose);
        if (_storage.IsEmpty())
        {
            GetComponent<Interaction>().enabled = false;
            if (GetComponent<Outline>()) GetComponent<Outline>().enabled = false;
            if (fullModel)
                fullModel.SetActive(false);
            if (emptyModel)
                emptyModel.SetActive(true);
            Mainframe.code.CreateGlobalEventDestroyWorldObject(transform);
            // Invoked by name, so renaming ExplodeAfterClose breaks this call.
            Invoke("ExplodeAfterClose", 0.1f);
        }
    }
    public void Reset()
    {
        // Removing this transform's ES3 reference from DestroyObjects takes the chest off the
        // saved destroyed-object list.
        var reference =ES3ReferenceMgrBase.Current.Get(transform);
        if (Mainframe.code.M_GlobalData.DestroyObjects.Contains(reference))
        {
            Mainframe.code.M_GlobalData.DestroyObjects.Remove(reference);
        }
        GetComponent<Interaction>().enabled = true;
        if (GetComponent<Outline>()) GetComponent<Outline>().enabled = true;
        opened = false;
        lootGenerated = false;
        // Passing true includes inactive objects, so every child is reactivated whatever state
        // closing left it in.
        foreach(var t in transform.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.SetActive(true);
        }
        gameObject.SetActive(true);
    }
    /// <summary>
    /// With needToExplode true, the chest shatters only if explodeAfterEmpty is set; with false, it
    /// is only deactivated.
    /// </summary>
    public void Explode(bool needToExplode)
    {
        if (needToExplode)
        {
            if (explodeAfterEmpty)
            {
                var exploderObject = Exploder.Utils.ExploderSingleton.Instance;
                exploderObject.transform.position = transform.position;
                exploderObject.ExplodeObject(gameObject);
            }
        }
        else DestroyEntity();
    }

    private void ExplodeAfterClose()
    {
        Explode(explodeAfterEmpty);
    }

    private void DestroyEntity()
    {
        // Deactivating instead of destroying leaves the object for Reset to restore.
        gameObject.SetActive(false);
    }

    public void PlayInteractionSfx()
    {
        // A missing source makes both sfx calls do nothing; the isPlaying checks keep Play from
        // restarting a running clip.
        if (!InteractionSoorce) return;
        if (!InteractionSoorce.isPlaying) InteractionSoorce.Play();
    }

    public void StopInteractionSfx()
    {
        if (!InteractionSoorce) return;
        if (InteractionSoorce.isPlaying) InteractionSoorce.Stop();
    }
}
