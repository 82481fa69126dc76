/*
 * Debug panel that adds configured items to the player's storage and runs test actions that write
 * diagnostics to the log. Awake wires the close button and two test buttons. AddCustomItem and
 * AddRareItems are public entry points, each adding a fresh copy made with Utility.Instantiate.
 */
using QuestSystem;
using UnityEngine;
using UnityEngine.UI;

public sealed class UICheat : MonoBehaviour
{
    [SerializeField] private Button closeButton;

    [SerializeField] private Item[] customItems;
    [SerializeField] private Item[] Rareitems;

    [Header("CustomTest")]
    [SerializeField] private Button btnCustomTest;
    [SerializeField] private Button btnCustomTest2;
    [SerializeField] private Object customObject;
    [SerializeField] private int customTestInt;
    [SerializeField] private RadioMessage customTestRadioMessage;

    [SerializeField, Header("QuestItemTest")] private QuestItem customTestQuestItem;
    [SerializeField] private Quest customTestQuest;
    [SerializeField] private string customTestString;
    [SerializeField] private Transform customTestTransform;
    
    public void Open()
    {
        // Activates only when hidden, so opening an already open panel does nothing.
        if (gameObject.activeSelf == false)
            gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Awake()
    {
        closeButton.onClick.AddListener(Close);

        btnCustomTest.onClick.AddListener(CustomTest);
        btnCustomTest2.onClick.AddListener(CustomTest2);
    }

    public void AddCustomItem(int i)
    {
        // An index past the array or an empty entry logs a warning and adds nothing; e.g. with 4
        // entries, i = 4 is rejected.
        if (customItems.Length <= i || customItems[i] == null)
        {
            this.LogWarning(string.Format("UICheat: CustomItem with index of {0} not set", i));
            return;
        }
        
        Item item = customItems[i];

        Global.code.Player.playerStorage.AddItem(Utility.Instantiate(item));

        this.LogSuccess(string.Format("UICheat: {0} added", item.ItemID));
    }
    

    public void AddRareItems()
    {
        // Adds one copy of each entry, in array order.
        for (int i = 0; i < Rareitems.Length; i++)
        {
            Item item = Rareitems[i];

            Global.code.Player.playerStorage.AddItem(Utility.Instantiate(item));
        }
    }

    void CustomTest()
    {
        this.Log("CustomTest".ColorYellow());

        // Logs the transform together with the reference ID the ES3 reference manager holds for
        // it.
        this.Log(string.Format("customTestTransform: {0} RefID: {1}", customTestTransform, ES3Internal.ES3ReferenceMgrBase.Current.Get(customTestTransform)).ColorYellow());
    }

    public int GetCurrentDisplayNumber()
    {
        var displayLayout = new System.Collections.Generic.List<DisplayInfo>();
        Screen.GetDisplayLayout(displayLayout);
        // Returns the main window's display position in the layout list, or -1 when List.IndexOf
        // does not find it.
        return displayLayout.IndexOf(Screen.mainWindowDisplayInfo);
    }
    
    void CustomTest2()
    {
        this.Log("CustomTest2".ColorYellow());

        int availableAmount;
        // Asks whether 10 of the first custom item fit in player storage; availableAmount receives
        // the count from the out parameter.
        bool isAbleToAddItem = Global.code.Player.playerStorage.IsAbleToAddItemWithAmount(customItems[0], 10, out availableAmount);
        
        this.Log(string.Format("IsAbleToAddItem: {0} | availableAmount: {1}", isAbleToAddItem, availableAmount));
      
    }
}
