/*
 * Sets up a blueprint button. Each InitBtn call shows the blueprint's icon and opens it in the
 * blueprints panel when the global data holds that blueprint. Otherwise it shows NullTexture and
 * opens an empty panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlueprintBtn : MonoBehaviour
{
    public Texture2D NullTexture;
    public RawImage Icon;

    Button button;

    void Awake()
    {
        button = GetComponent<Button>();
    }

    //true可附魔，false不可附魔
    public bool InitBtn(Blueprint blueprint)
    {
        // Old listeners are removed first, so calling InitBtn again leaves only one click handler.
        button.onClick.RemoveAllListeners();
        if (GlobalDataHelper.IsGlobalDataValid() && Mainframe.code.M_GlobalData.HasBlueprint(blueprint.GetComponent<Item>().ItemID))
        {
            Icon.texture = blueprint.GetComponent<Item>().icon;
            button.onClick.AddListener(() => {
                //显示移民图纸面板
                Global.code.uiBlueprints.ShowSpecificOne(blueprint);
            });
            return true;
        }
        Icon.texture = NullTexture;
        button.onClick.AddListener(() => {
            //显示空的图纸面板
            Global.code.uiBlueprints.ShowSpecificOne(null);
        });
        return false;
    }
}
