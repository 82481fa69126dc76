/*
 * A clickable recipe button in the cooking menu. Initiate fills it from a recipe or marks it as
 * not learned. A click passes the recipe to the global cooking window. Hovering shows the outline
 * and, for a filled button, the recipe tips.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CookFoodIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RawImage icon;
    public Text txtName;
    public Text txtDescription;
    
    public CookBook M_CookBook;
    public GameObject selectedOutline;
    
    public GameObject NotLearned;

    void Awake()
    {
        // The click handler is wired once here, so it calls Cook with whatever recipe Initiate
        // assigns later.
        GetComponent<Button>().onClick.AddListener(Cook);
        NotLearned.SetActive(false);
    }

    public void Initiate(CookBook _book)
    {
        if (_book)
        {
            M_CookBook = _book;
            txtName.text = _book.Name;
            icon.texture = _book.Harvested.GetComponent<Item>().icon;
        }
        else
        {
            // A null recipe leaves M_CookBook unset and disables the button, so Cook cannot be
            // triggered from it.
            GetComponent<Button>().interactable = false;
            NotLearned.SetActive(true);
        }

        selectedOutline.SetActive(false);
    }

    public void Cook()
    {
        Global.code.uiMakeFood.Cook(M_CookBook);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        selectedOutline.SetActive(true);

        // Tips are shown and hidden only when a recipe is set, so not-learned buttons only toggle
        // the outline.
        if (M_CookBook)
        {
            Global.code.uiMakeFood.ShowCookBookTips(M_CookBook, transform.position);
        }
            
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        selectedOutline.SetActive(false);

        if (M_CookBook)
            Global.code.uiMakeFood.HideCookBookTips();
    }
}
