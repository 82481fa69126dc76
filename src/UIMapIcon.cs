/*
 * Map icon made of an image and a label, filled either from explicit values or from a
 * UIMapIconData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class UIMapIcon : MonoBehaviour
{
    [SerializeField] private Image imgIcon;
    [SerializeField] private TextMeshProUGUI tmpIconName;

    public Image ImgIcon => imgIcon;

    [SerializeField] private Vector2 offset;

    /// <summary>
    /// Leaving a nullable argument null keeps the current color or position. A given position has
    /// the serialized offset added: (100,50) with an offset of (0,-20) lands at (100,30).
    /// </summary>
    public void Init(Sprite icon, string iconText = "", Vector2? anchoredPosition = null, Color? iconColor = null,
        Color? textColor = null)
    {
        imgIcon.sprite = icon;
        if (iconColor != null)
        {
            imgIcon.color = iconColor.Value;
        }

        tmpIconName.text = iconText;
        if (textColor != null)
        {
            tmpIconName.color = textColor.Value;
        }

        if (anchoredPosition != null)
        {
            (transform as RectTransform).anchoredPosition = anchoredPosition.Value + offset;
        }
    }

    /// <summary>
    /// This overload sets only the sprite and the name; color and position are left as they are.
    /// </summary>
    public void Init(UIMapIconData data)
    {
        imgIcon.sprite = data.Icon;
        tmpIconName.text = data.IconName;
    }
}
