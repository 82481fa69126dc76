/*
 * Developer browser that lists item catalogues or enemy prefabs as rows under itemListGroup. Each
 * Refresh entry point shows the item or enemy page and picks a list from RM.code's catalogues or
 * loads the enemy prefabs. It passes that list to Refresh or RefreshEnemies, which clear the old
 * rows and add one row per non-null entry. Rows are filled by fixed child index, so the row
 * prefabs must keep that child order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class UIDevConsole : MonoBehaviour
{

    public Transform itemListGroup;
    public Transform itemListIcon;
    public Transform enemyListIcon;

    public GameObject pageEnemy;
    public GameObject pageItems;

    public void Open()
    {
        // The list is rebuilt only when the console goes from hidden to shown; calling Open while
        // visible keeps the current rows.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            RefreshAll();
        }
    }

    public void RefreshAll()
    {
        pageEnemy.SetActive(false);
        pageItems.SetActive(true);
        Refresh(RM.code.allItems.items);
    }

    public void RefreshWeapons()
    {
        pageEnemy.SetActive(false);
        pageItems.SetActive(true);
        List<Transform> itemList = new List<Transform>();
        foreach (var item in RM.code.allItems.items)
        {
            // Weapons are the entries of the full item list that carry a WeaponRaycast component;
            // null entries are skipped.
            if (item && item.GetComponent<WeaponRaycast>())
                itemList.Add(item);
        }
        Refresh(itemList);
    }

    public void RefreshArmors()
    {
        pageEnemy.SetActive(false);
        pageItems.SetActive(true);
        Refresh(RM.code.allClothes.items);
    }

    public void RefreshMaterials()
    {
        pageEnemy.SetActive(false);
        pageItems.SetActive(true);
        Refresh(RM.code.allMaterials.items);
    }

    public void RefreshTradingItems()
    {
        pageEnemy.SetActive(false);
        pageItems.SetActive(true);
        Refresh(RM.code.allDecorationItems.items);
    }



    public void RefreshEnemies()
    {
        pageEnemy.SetActive(true);
        pageItems.SetActive(false);
        List<Transform> enemyList = new List<Transform>();
        // Loads every Transform asset under a Resources folder named Enemies.
        enemyList = Resources.LoadAll("Enemies", typeof(Transform)).Cast<Transform>().ToList();
        RefreshEnemies(enemyList);
    }

    public void RefreshEnemies(List<Transform> enemies)
    {

        // Destroy takes effect at the end of the frame, so the old rows linger alongside the new
        // ones until then.
        foreach (Transform child in itemListGroup)
        {
            Destroy(child.gameObject);
        }

        foreach (var enemy in enemies)
        {
            if (enemy)
            {
                Character character = enemy.GetComponent<Character>();
                Transform listIcon = Instantiate<Transform>(enemyListIcon);
                // SetParent keeps world scale by default, so under a scaled canvas the local scale
                // changes; resetting it to one keeps the prefab's size.
                listIcon.SetParent(itemListGroup);
                listIcon.localScale = Vector3.one;
                // Enemy row children: 0 name, 1 weapon name, 2 skill, 3 damage, 4 health, 5 sight
                // bonus.
                listIcon.GetChild(0).GetComponent<Text>().text = character.name;
                listIcon.GetChild(1).GetComponent<Text>().text = character.weapon.name;
                listIcon.GetChild(2).GetComponent<Text>().text = character.skill.ToString();
                listIcon.GetChild(3).GetComponent<Text>().text = character.damage.ToString();
                listIcon.GetChild(4).GetComponent<Text>().text = character.health.ToString();
                listIcon.GetChild(5).GetComponent<Text>().text = character.sightbonus.ToString();
            }
        }
    }

    public void Refresh(List<Transform> items)
    {
        foreach (Transform child in itemListGroup)
        {
            Destroy(child.gameObject);
        }

        foreach (var item in items)
        {
            if (item)
            {
                Item i = item.GetComponent<Item>();
                Transform listIcon = Instantiate<Transform>(itemListIcon);
                listIcon.SetParent(itemListGroup);
                listIcon.localScale = Vector3.one;
                // Without an icon, child 0 keeps the prefab's own texture.
                if (i.icon)
                {
                    listIcon.GetChild(0).GetComponent<RawImage>().texture = i.icon;
                }
                listIcon.GetChild(1).GetComponent<Text>().text = i.DisplayName;
                listIcon.GetChild(2).GetComponent<Text>().text = i.GetDisplayDescription();
                listIcon.GetChild(3).GetComponent<Text>().text = i.GetPrice().ToString();
                // Child 5 shows armor for Equipment and child 4 shows damage for weapons; an item
                // with neither keeps the prefab's text in both.
                if (i.GetComponent<Equipment>())
                {
                    listIcon.GetChild(5).GetComponent<Text>().text = i.GetComponent<Equipment>().armor.ToString();
                }
                if (i.GetComponent<WeaponRaycast>())
                {
                    listIcon.GetChild(4).GetComponent<Text>().text = i.GetComponent<WeaponRaycast>().damage.ToString();
                }
            }
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
