/*
 * Switches between tab panels with DOTween animations and can remember the last chosen tab in
 * PlayerPrefs. Start wires each tab's button, waits one frame, then picks an initial tab
 * immediately: the tab flagged defaultUnowned when there are no purchases, otherwise the saved
 * tab. ProceedTabSwitchAnimation restyles every button, moves and pulses the selection marker, and
 * fades the chosen panel in and the others out. When the chosen panel's fade completes, it is
 * saved through SetDefaultTab.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Linq;

public class TabSelectionAnimation : MonoBehaviour
{
    [SerializeField] TabStruct[] tabs;

    [SerializeField] RectTransform selectionRt;
    [SerializeField] Image selectionImage;

    [SerializeField] Font normalFont;
    [SerializeField] Font selectedFont;

    [SerializeField] float animTime = .5f;

    [SerializeField] [Header("Normal Button Color settings")]
    private Color normalButtonColor;
    [Space]
    [SerializeField] ColorBlock normalColorBlock;
    [Space]
    [SerializeField] [Header("Selected Button Color settings")]
    private Color selectedButtonColor;
    [Space]
    [SerializeField] ColorBlock selectedColorBlock;

    /// <summary>
    /// PlayerPrefs key for the remembered tab; an empty key turns saving and restoring off.
    /// </summary>
    [SerializeField] string prefsAdress = string.Empty;

    [System.Serializable]
    public struct TabStruct
    {
        public Button selectButton;

        public CanvasGroup root;
        public RectTransform headerRect;
        public Text headerLabel;

        public bool defaultUnowned;
    }

    IEnumerator Start()
    {
        foreach (var tab in tabs)
            InitTab(tab);

        yield return null;

        // FirstOrDefault on a struct array yields a default struct when nothing matches, so a null
        // selectButton means there is no such tab.
        var unownedDefaultTab = tabs.FirstOrDefault(t => t.defaultUnowned);

        if (unownedDefaultTab.selectButton != null && Purchases.LoadPurchases().Count == 0)
        {
            ProceedTabSwitchAnimation(unownedDefaultTab, true);
            yield break;
        }

        if (!string.IsNullOrEmpty(prefsAdress))
        {
            var selectTabName = PlayerPrefs.GetString(prefsAdress);

            var selectedDefaultTab = tabs.FirstOrDefault(t => t.root.gameObject.name == selectTabName);

            if (selectedDefaultTab.selectButton != null)
                ProceedTabSwitchAnimation(selectedDefaultTab, true);
        }
    }

    void InitTab(TabStruct tab)
    {
        tab.selectButton.onClick.AddListener(() =>
        {
            ProceedTabSwitchAnimation(tab);
        });
    }

    void ProceedTabSwitchAnimation(TabStruct selectedTab, bool immediate = false)
    {
        // Finishing pending tweens first stops rapid clicks from stacking scale or fade tweens.
        selectionRt.DOComplete();
        selectionImage.DOComplete();

        foreach (var tab in tabs)
        {
            tab.selectButton.image.DOComplete();

            tab.headerLabel.font = tab.root == selectedTab.root ? selectedFont : normalFont;
            tab.selectButton.image.DOColor(tab.root == selectedTab.root ? selectedButtonColor : normalButtonColor,
                immediate ? .01f : animTime);

            tab.selectButton.colors = tab.root == selectedTab.root ? selectedColorBlock : normalColorBlock;
        }

        // Alpha is reset to 0 so the marker fades in again at the new header position.
        selectionImage.color = new Color(selectionImage.color.r, selectionImage.color.g, selectionImage.color.b, 0);
        selectionRt.localPosition = selectedTab.headerRect.localPosition;

        // Two yoyo loops scale up to 1.05 and back; with animTime 0.5 each half takes about 0.167
        // s.
        selectedTab.selectButton.transform.DOScale(Vector3.one * 1.05f, immediate ? .01f : animTime / 3).SetLoops(2, LoopType.Yoyo);

        selectionRt.DOScale(Vector3.one * 1.05f, immediate ? .01f : animTime / 3).SetLoops(2, LoopType.Yoyo);

        selectionImage.DOFade(1, immediate ? .01f : animTime);

        foreach (var tab in tabs)
        {
            // Completing with callbacks runs the earlier fades' OnComplete handlers now, before
            // the new fade is set up.
            tab.root.DOComplete(true);

            // Every panel stays non-interactive during the fade; only the selected one is
            // re-enabled when its fade ends.
            tab.root.interactable = false;

            if (tab.root == selectedTab.root)
            {
                var fadeTween = tab.root.DOFade(1, immediate ? .01f : animTime);
                fadeTween.OnComplete(() =>
                {
                    tab.root.interactable = true;
                    tab.root.blocksRaycasts = true;

                    SetDefaultTab(tab);
                });
            }
            else
            {
                var fadeTween = tab.root.DOFade(0, immediate ? .01f : animTime);
                fadeTween.OnComplete(() =>
                {
                    tab.root.interactable = false;
                    tab.root.blocksRaycasts = false;
                });
            }
        }
    }

    void SetDefaultTab(TabStruct tab)
    {
        if (string.IsNullOrEmpty(prefsAdress))
            return;

        PlayerPrefs.SetString(prefsAdress, tab.root.gameObject.name);
        PlayerPrefs.Save();
    }
}
