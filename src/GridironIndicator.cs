/*
 * Drives the cooking-grill prompt: once the food is finished it offers taking it, otherwise it
 * shows the add-food group and, while not cooking, the prepare group. Each such refresh rebuilds
 * one food button per player or quick-slot item whose Food has a FinishFood, registers the buttons
 * in the button group and reselects the remembered index. ChangePotSelectOne cycles that index
 * with wraparound and scrolls the content, and CurrentSelectedBtn returns the button at the index.
 * The fuel text is written as Fuel/MaxFuel from the grill cached by the last Refresh.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.UI;

public partial class GridironIndicator : InteractionIndicator
{

    public GameObject AddFoodGroupGroup;

    public GameObject PrepareGroup;
    public Transform FoodsRoot;
    public Transform FoodBtnPrefab;
    public ButtonGroup P_ButtonGroup;
    public GameObject TakeFoodGroup;
    [SerializeField]
    private RectTransform potScrollView;

    [SerializeField]
    private LocalizeStringEvent localizedStringEventAddWood;

    /// <summary>
    /// Position of the selected button, kept across refreshes; Refresh clamps it to the last button
    /// when the list shrinks.
    /// </summary>
    public int _foodBtnIndex = 0;
    /// <summary>
    /// Cached by Refresh so RreshWoodAmount can run later without an interaction.
    /// </summary>
    private Gridiron gridiron;

    /// <summary>
    /// Counts buttons while they are built and becomes each button's index; reset to 0 before every
    /// rebuild.
    /// </summary>
    private int _tempIndex = 0;

    private int tempIdnex = 0;

    public override void Refresh(Interaction interaction)
    {
        base.Refresh(interaction);

        Gridiron gridiron = interaction.root.GetComponent<Gridiron>();
        // Cached before the validity checks, so RreshWoodAmount re-checks the network object
        // itself.
        this.gridiron = gridiron;

        if (!gridiron.Object)
        {
            return;
        }

        if (!gridiron.Object.IsValid)
        {
            return;
        }


        if (gridiron.IsFinished)
        {
            if (AddFoodGroupGroup.activeSelf)
            {
                AddFoodGroupGroup.SetActive(false);
            }

            TakeFoodGroup.SetActive(true);
        }

        else
        {
            if (!AddFoodGroupGroup.activeSelf)
            {
                AddFoodGroupGroup.SetActive(true);
            }

            TakeFoodGroup.SetActive(false);
            if (!gridiron.IsCooking)
            {
                if (!PrepareGroup.activeSelf)
                {
                    PrepareGroup.SetActive(true);
                }
            }
            else
            {
                if (PrepareGroup.activeSelf)
                {
                    PrepareGroup.SetActive(false);
                }
            }

            // Old buttons are destroyed and the button group is cleared, so both hold only the
            // list built below.
            for (int i = FoodsRoot.childCount - 1; i >= 0; i--)
            {
                Destroy(FoodsRoot.GetChild(i).gameObject);
            }

            _tempIndex = 0;

            P_ButtonGroup.ClearButtons();
            // Stored items come before quick slots, so two stored foods and one quick-slot food
            // get indices 0, 1 and 2.
            for (int i = 0; i < Global.code.Player.playerStorage.Items.Count; i++)
            {
                if (Global.code.Player.playerStorage.Items[i] != null && Global.code.Player.playerStorage.Items[i].GetComponent<Food>()
                    && Global.code.Player.playerStorage.Items[i].GetComponent<Food>().FinishFood != null)
                {

                    Transform temp = Utility.Instantiate(FoodBtnPrefab, FoodsRoot);
                    temp.GetComponent<FoodBtn>().InitFoodBtn(null, gridiron, Global.code.Player.playerStorage.Items[i].transform, true, _tempIndex);

                    P_ButtonGroup.AddButton(temp.GetComponent<Button>());
                    _tempIndex++;
                }
            }

            for (int i = 0; i < Global.code.Player.quickSlotStorage.Items.Count; i++)
            {

                if (Global.code.Player.quickSlotStorage.Items[i] != null && Global.code.Player.quickSlotStorage.Items[i].GetComponent<Food>() &&
                    Global.code.Player.quickSlotStorage.Items[i].GetComponent<Food>().FinishFood != null)
                {
                   

                    Transform temp = Utility.Instantiate(FoodBtnPrefab, FoodsRoot);
                    temp.GetComponent<FoodBtn>().InitFoodBtn(null, gridiron, Global.code.Player.quickSlotStorage.Items[i].transform, true, _tempIndex);

                    P_ButtonGroup.AddButton(temp.GetComponent<Button>());
                    _tempIndex++;

                }
            }

            // With 3 buttons and a saved index of 5, the index becomes 2 before clicking; with no
            // buttons, nothing is clicked.
            if (P_ButtonGroup.Buttons.Count > 0)
            {
                if (P_ButtonGroup.Buttons.Count - 1 < _foodBtnIndex)
                {
                    _foodBtnIndex = P_ButtonGroup.Buttons.Count - 1;
                }

                P_ButtonGroup.ClickButtonByIndex(_foodBtnIndex);
            }

            RreshWoodAmount();
        }
    }


    public void RreshWoodAmount()
    {
        if (!gridiron || !gridiron.Object || !gridiron.Object.IsValid)
            return;

        SetStringVariable(localizedStringEventAddWood, "amount", $"{gridiron.Fuel}/{gridiron.MaxFuel}");
    }

    public void ChangePotSelectOne(bool next)
    {

        Debug.Log("Next " + next.ToString());
        if (FoodsRoot.childCount == 0)
        {
            return;
        }

        // Index wraps: next from the last button goes to 0, and previous from 0 goes to the last.
        if (next)
        {
            _foodBtnIndex++;
            if (_foodBtnIndex > P_ButtonGroup.Buttons.Count - 1)
            {
                _foodBtnIndex = 0;
            }
        }
        else
        {
            _foodBtnIndex--;
            if (_foodBtnIndex < 0)
            {
                _foodBtnIndex = P_ButtonGroup.Buttons.Count - 1;
            }
        }

        RectTransform contentRectTransform = P_ButtonGroup.GetComponent<RectTransform>();
        float contentWidth = contentRectTransform.rect.width;
        float maskWidth = potScrollView.sizeDelta.x;
        // Content wider than the mask shifts left in proportion to the index: 5 buttons,
        // sizeDelta.x 400 and index 2 give x = 400 * -2/4 = -200; narrower content sits at x 0.
        if (contentWidth > maskWidth)
        {
            Vector3 localPos = contentRectTransform.localPosition;
            float newContentXPos = contentRectTransform.sizeDelta.x * (-1f * _foodBtnIndex / (P_ButtonGroup.Buttons.Count - 1));
            contentRectTransform.localPosition = new Vector3(newContentXPos, localPos.y, localPos.z);
        }
        else
        {
            contentRectTransform.localPosition = new Vector3(0, contentRectTransform.localPosition.y, contentRectTransform.localPosition.z);
        }

        Debug.Log("foodBtnIndex " + _foodBtnIndex.ToString());
        P_ButtonGroup.ClickButtonByIndex(_foodBtnIndex);

    }

    /// <summary>
    /// Returns null when the index is not below the button count.
    /// </summary>
    public FoodBtn CurrentSelectedBtn
    {
        get
        {
            if (P_ButtonGroup.Buttons.Count > _foodBtnIndex)
            {
                return P_ButtonGroup.Buttons[_foodBtnIndex].GetComponent<FoodBtn>();
            }

            return null;
        }
    }
}
