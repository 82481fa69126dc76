/*
 * Copies a UI Slider's value onto an optional fill Image and a text label. Start runs it once so
 * the label is correct before the first change.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomSlider : MonoBehaviour
{
    public Image slider;
    public Text txtValue;
    public bool usePercent;
    public bool intOnly;

    void Start()
    {
        OnSliderChange(GetComponent<Slider>());
    }

    public void OnSliderChange(Slider _slider)
    {
        if (slider)
            slider.fillAmount = (_slider.value-_slider.minValue)/(_slider.maxValue-_slider.minValue);
        // intOnly shows 7.25 as "7"; otherwise it shows "7.25".
        txtValue.text = intOnly ? _slider.value.ToString("F0") : _slider.value.ToString("F2");
        txtValue.text += usePercent ? "%" : "";
    }
}
