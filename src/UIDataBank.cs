/*
 * Builds and shows a two-level list of data entries. Open clears earlier rows and switches the
 * main UI state. It then creates one first-level row per DataLayer, keyed by its DataType, and
 * nests one second-level row per DataInstance under the row of its type. ShowSpecificInstance
 * fills the detail panel, and Close destroys the rows and closes the main UI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDataBank : MonoBehaviour
{
    public BaseLevelPartObj PrefabsPartObj;
    public Color[] ColorBtnSelf;
    public ContentSizeFitter ParentPartFirstLevel;
    public Text Title;
    public Text Description;
    public Image Icon;

    
    /// <summary>
    /// Holds every row created by Open, both layers and entries, so that ClearInstances can destroy
    /// them all.
    /// </summary>
    List<GameObject> Instances = new List<GameObject>();
    public void Open()
    {
        Icon.gameObject.SetActive(false);
        Title.text = string.Empty;
        Description.text = string.Empty;

        // Rows of an earlier opening go first (the main panel's entry tab opens it again), so each entry is listed once.
        ClearInstances();
        Global.code.uiMain.Open(UIState.数据库);

        Debug.Log("开始初始化！！！！");

        Dictionary<DataType, BaseLevelPartObj> dataLayerDict = new Dictionary<DataType, BaseLevelPartObj>();

        List<DataLayer> dataLayers = Mainframe.code.M_GlobalData.DataLayers;
        for (int i = 0; i < dataLayers.Count; i++)
        {
            BaseLevelPartObj part = Instantiate(PrefabsPartObj);
            part.name = dataLayers[i].ToString();
            part.Init(dataLayers[i].DisplayName, null, PartsLevel.First, null);
            Instances.Add(part.gameObject);

            // Two layers with the same DataType make Add throw, which stops Open part way through.
            dataLayerDict.Add(dataLayers[i].DataType, part);
        }

        List<DataInstance> dataInstances = Mainframe.code.M_GlobalData.DataInstances;
        for (int i = 0; i < dataInstances.Count; i++)
        {
            BaseLevelPartObj part = Instantiate(PrefabsPartObj);

            // An entry whose DataType has no layer throws KeyNotFoundException here.
            var targetParentObj = dataLayerDict[dataInstances[i].DataType];
            targetParentObj.MarkHasSubObj();

            part.Init(dataInstances[i].DisplayName, targetParentObj, PartsLevel.Second, dataInstances[i]);
            Instances.Add(part.gameObject);
        }

        gameObject.SetActive(true);
    }

    public void ShowSpecificInstance(DataInstance dataInstance)
    {
        Icon.gameObject.SetActive(true);
        Title.text = dataInstance.DisplayName;
        Description.text = dataInstance.DisplayDescription;
        Icon.sprite = dataInstance.Icon;
    }
    public void Close()
    {
        ClearInstances();
        Global.code.uiMain.Close();
        gameObject.SetActive(false);
    }

    void ClearInstances()
    {
        // Destroy is deferred to the end of the frame, but the list is cleared at once, so a
        // following Open starts with an empty list.
        for (int i = Instances.Count - 1; i >= 0; i--)
        {
            Destroy(Instances[i]);
        }
        Instances.Clear();
    }
}
