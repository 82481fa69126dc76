/*
 * Radio panel that lists received messages when the radio station works and shows a notice when it
 * does not. Open records whether the station is functional and rebuilds the list. The panel also
 * rebuilds whenever the RadioSystem reports a new message. It exposes its content root so each
 * RadioMessageUI can test its own visibility against it.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0618

public class UIRadio : MonoBehaviour
{
    [SerializeField] private RadioSystem radioSystem;

    [SerializeField] private RadioMessageUI pfRadioMessageUI;

    [SerializeField] private GameObject radioNonFunctionalTip;
    [SerializeField] private GameObject emptyRadioMessageTip;
    [SerializeField] private Transform radioMessageContentRoot;
    [SerializeField] private Button btnClose;

    private bool _isRadioStationFunctional;

    public void Open(bool isRadioStationFunctional)
    {
        _isRadioStationFunctional = isRadioStationFunctional;

        Refresh();
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        Global.code.uiCombat.HideTooltip();
    }

    public RectTransform RadioMessageContentRootRectTransform => radioMessageContentRoot as RectTransform;

    private void Awake()
    {
        btnClose.onClick.AddListener(Close);

        // Unsubscribing first prevents a double handler, and OnDestroy removes it so the event
        // does not call into a destroyed panel.
        Mainframe.code.RadioSystem.OnRadioMessageAdded -= Refresh;
        Mainframe.code.RadioSystem.OnRadioMessageAdded += Refresh;
    }

    private void OnDestroy()
    {
        Mainframe.code.RadioSystem.OnRadioMessageAdded -= Refresh;
    }

    private void Refresh()
    {
        radioNonFunctionalTip.SetActive(!_isRadioStationFunctional);

        RefreshRadioMessages();
    }

    private void RefreshRadioMessages()
    {
        radioMessageContentRoot.gameObject.SetActive(_isRadioStationFunctional);
        emptyRadioMessageTip.SetActive(false);

        if (!_isRadioStationFunctional) return;

        // The list is rebuilt from scratch each time, with one new entry per stored message in
        // list order.
        radioMessageContentRoot.DestroyAllChildren();

        foreach (var radioMessage in radioSystem.RadioMessages)
        {
            var radioMessageUI = Instantiate(pfRadioMessageUI, radioMessageContentRoot);

            radioMessageUI.Init(radioMessage);
        }

        emptyRadioMessageTip.SetActive(radioSystem.RadioMessages.Count == 0);
    }
}
