/*
 * Death screen that holds respawn choices behind a countdown. Open builds one button per usable
 * bed, or shows the random-respawn panel when there are none, disables those choices and runs CS
 * each second, starting from the world's respawn time. At zero CS enables buttonRespawn and every
 * button in InteractBtns, and each choice calls Player.Respawn and closes the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDeath : MonoBehaviour
{
    public int timer;
    public Button buttonRespawn;
    public Text txtTimer;

    [Header("选择出生点")]
    public GameObject RandomRespawnPenal;
    public GameObject BedRespawnPenal;
    public Button RandomRespawnBtn;
    public Transform BedBtnPrefab;
    public Transform BedBtnRoot;

    List<Button> InteractBtns = new List<Button>();

    void Start()
    {
        //随机出生点
        RandomRespawnBtn.onClick.AddListener(() =>
        {
            Close();
            Global.code.Player.Respawn();
        });
    }

    public void Open()
    {
        InteractBtns.Clear();

        if (WorldScene.code.Beds.Count > 0)
        {
            foreach (Transform child in BedBtnRoot)
            {
                Destroy(child.gameObject);
            }


            //床铺出生点
            for (int i = 0; i < WorldScene.code.Beds.Count; i++)
            {
                // A bed is offered when spawn points are shared or when the current character
                // built it.
                if (Mainframe.code.WorldManager.IsSpawnPointShared ||
                    WorldScene.code.Beds[i].BuilderID == Mainframe.code.SaveManager.CurrentCharacterGuid)
                {
                    var bedItem = Utility.Instantiate(BedBtnPrefab, BedBtnRoot);
                    bedItem.GetComponentInChildren<Text>(true).text = WorldScene.code.Beds[i].GetComponent<BuildingPiece>().DisplayName;
                    var bedBtn = bedItem.GetComponent<Button>();

                    bedBtn.interactable = false;
                    InteractBtns.Add(bedBtn);


#pragma warning disable CA2214 // 不要调用可重写的方法
                    // Copies the bed into a per-iteration local so the click handler captures this
                    // bed; the lambda would otherwise read the shared loop index i after the loop,
                    // when it equals Beds.Count.
                    var tempBed = WorldScene.code.Beds[i].transform; //把bed写入temp
#pragma warning restore CA2214 // 不要调用可重写的方法
                    bedBtn.onClick.AddListener(() =>
                    {
                        Global.code.Player.Respawn(tempBed);
                        Close();
                    });
                }
            }

            RandomRespawnBtn.interactable = false;
            InteractBtns.Add(RandomRespawnBtn);
            RandomRespawnPenal.SetActive(false);
            BedRespawnPenal.SetActive(true);
        }
        else
        {
            RandomRespawnPenal.SetActive(true);
            BedRespawnPenal.SetActive(false);
        }


        gameObject.SetActive(true);
        buttonRespawn.interactable = false;


        timer = Mainframe.code.WorldManager.RespawnTime;
        txtTimer.text = timer.ToString();
        // Stops any countdown left from an earlier Open so two repeating CS calls do not run at
        // once.
        CancelInvoke("CS");
        InvokeRepeating("CS", 1f, 1f);
    }

    void CS()
    {
        timer--;
        // E.g. RespawnTime 3 shows 3, 2, 1, then 0 with the buttons enabled on the third tick; a
        // zero or negative time is clamped to 0 on the first tick.
        if (timer <= 0)
        {
            timer = 0;
            buttonRespawn.interactable = true;

            for (int i = 0; i < InteractBtns.Count; i++)
            {
                InteractBtns[i].interactable = true;
            }
        }
        txtTimer.text = timer.ToString();
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void ButtonRespawn()
    {
        if (timer <= 0)
        {
            Global.code.Player.Respawn();
            Close();
        }
    }
}
