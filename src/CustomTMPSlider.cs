/*
 * Mirrors a slider's value into a text label and, when one is assigned, an image's fill. Awake
 * subscribes to value changes, and Start pushes the starting value once, since setting it in the
 * Inspector raises no change event.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public sealed class CustomTMPSlider : MonoBehaviour
{
    [SerializeField] Slider slider;
    [SerializeField] Image imgSliderFill;
    [SerializeField] TextMeshProUGUI tmpValue;
    [SerializeField] bool usePercent;
    [SerializeField] bool intOnly;
    private bool _onlyShowInt;

    void Awake()
    {
        slider.onValueChanged.AddListener(OnSliderValueChange);
        _onlyShowInt = intOnly || slider.wholeNumbers;
    }

    void Start()
    {
        OnSliderValueChange(slider.value);
    }

    void OnSliderValueChange(float value)
    {
        if (imgSliderFill)
        {
            imgSliderFill.fillAmount = (slider.value - slider.minValue) / (slider.maxValue - slider.minValue);
        }

        // Whole-number mode truncates, so 3.7 shows "3". Otherwise two decimals are shown, as in
        // "3.70", and "%" is appended when set.
        tmpValue.text = _onlyShowInt ? $"{(int)slider.value}" : $"{slider.value:F2}";
        tmpValue.text += usePercent ? "%" : "";
    }
}
