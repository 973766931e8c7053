/*
 * Shows how many players are online and animates a matching indicator. UpdateStatus stores the
 * count and the matching flag in static fields and restarts the tagged informer, whose Start
 * schedules UpdateVisualStatus one second later. That method fades the panel in, pulses the
 * counter when it changes, flips the icon and starts the matching animation when requested. The
 * remaining handlers toggle the main and help popups, open online play and store the battleboard
 * visibility setting.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OnlineInformerManager : MonoBehaviour
{
    public UiNavManager navManager;
    
    public TextMeshProUGUI counterText;
    public Image activeCircle;
    public Image icon;

    public CanvasGroup canvasGroup;
    
    public GameObject mainPopup;
    public GameObject helpPopup;
    
    public Toggle hideDuringGameplayCheckbox;

    /// <summary>
    /// -1 means no count has been received yet, and UpdateVisualStatus does nothing until it
    /// changes.
    /// </summary>
    private static  int _playersOnline = -1;

    /// <summary>
    /// Non-zero while MatchingAnimation runs, which keeps a second run from starting.
    /// </summary>
    private int _matchingAnimCounter = 0;
    private static bool _isMatchingNow = false;
    
    /// <summary>
    /// The statics keep the latest values even when no informer exists, and an informer created
    /// later shows them once its own Start runs.
    /// </summary>
    public static void UpdateStatus(int playersOnline, bool isMatchingNow)
    {
        _playersOnline = playersOnline;
        _isMatchingNow = isMatchingNow;
        
        var onlineInformerGO = GameObject.FindWithTag("InfoPanelTag");
        
        if(onlineInformerGO != null)
        {
            var onlineInformer = onlineInformerGO.GetComponent<OnlineInformerManager>();

            if (onlineInformer != null)
            {
                onlineInformer.Start();
            }
        }
    }
    
    private void Awake()
    {
        // The checkbox means hide and the setting means enable, so the value is inverted here and
        // in OnEnableCheckboxClick.
        hideDuringGameplayCheckbox.isOn = !OnlineInformerSettings.EnableInBattleboard;
    }

    
    private void Start()
    {
        Invoke("UpdateVisualStatus", 1f);
    }
    
    public void UpdateVisualStatus()
    {
        if (_playersOnline == -1)
            return;

        // Fades a fully transparent panel to full opacity over one second.
        if (canvasGroup.alpha == 0f)
        {
            DOTween.To(    () => { return canvasGroup.alpha; },
                a =>  { canvasGroup.alpha = a; },
                1, 1f);
        }

        if (counterText.text != _playersOnline.ToString())
        {
            counterText.transform.DOPunchScale(new Vector3(1.05f, 1.05f, 1f), 0.5f, 5, 1f);
        }

        counterText.text = _playersOnline.ToString();
        StartCoroutine(IconAnimation());

        if (_matchingAnimCounter == 0 && _isMatchingNow)
            StartCoroutine(MatchingAnimation());
    }

    private System.Collections.IEnumerator IconAnimation()
    {
        icon.transform.localScale = new Vector3(-1f, 1f, 1f);
        
        yield return new WaitForSeconds(0.3f);
        icon.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    private System.Collections.IEnumerator MatchingAnimation()
    {
        // Cleared at once so that one UpdateStatus call with matching true yields one run, not a
        // restart on every refresh.
        _isMatchingNow = false;
        
        // Ten cycles of three 0.5 s steps each, so one run lasts about 15 seconds.
        while (_matchingAnimCounter < 10)
        {
            _matchingAnimCounter++;
            activeCircle.enabled = true;
            // Adds 100 to 399 degrees around z over 1.5 s, spanning the whole cycle.
            activeCircle.rectTransform.DOLocalRotate(new Vector3(0f, 0f, Random.Range(100, 400)), 1.5f, RotateMode.LocalAxisAdd);

            // aColor is a local copy; each alpha setter writes into it and reassigns the whole
            // colour, because Color is a struct.
            Color aColor = activeCircle.color;

            DOTween.To(    () => { return aColor.a; },
                a =>  { aColor.a = a; activeCircle.color = aColor; },
                0.1f, 0.5f);
            
            Color cColor = icon.color;
            Color rColor = new Color(Random.Range(0f, 0.8f), Random.Range(0f, 0.8f), Random.Range(0f, 0.8f));

            // The getter returns the colour captured at the start of the cycle, so each colour
            // tween starts from that value.
            DOTween.To(    () => { return cColor; },
                c =>  { icon.color = c; },
                rColor, 0.5f);

            yield return new WaitForSeconds(0.5f);

            DOTween.To(    () => { return aColor.a; },
                a =>  { aColor.a = a; activeCircle.color = aColor; },
                Random.Range(0.1f, 0.5f), 0.5f);

			rColor = new Color(Random.Range(0f, 0.8f), Random.Range(0f, 0.8f), Random.Range(0f, 0.8f));

			DOTween.To(    () => { return cColor; },
                c =>  { icon.color = c; },
                rColor, 0.5f);

            yield return new WaitForSeconds(0.5f);

            DOTween.To(    () => { return aColor.a; },
                a =>  { aColor.a = a; activeCircle.color = aColor; },
                0.5f, 0.5f);

            DOTween.To(    () => { return cColor; },
                c =>  { icon.color = c; },
                Color.black, 0.5f);

            yield return new WaitForSeconds(0.5f);
        }

        activeCircle.enabled = false;
        _matchingAnimCounter = 0;
        
    }
    
    public void OnInformerClick()
    {
        if (mainPopup.activeInHierarchy || helpPopup.activeInHierarchy)
        {
            ClosePopups();
        }
        else
        {
            ShowMainPopup();
        }
    }

    public void OnHelpButtonClick()
    {
        ShowHelpPopup();
    }

    public void CloseHelpPopup()
    {
        ShowMainPopup();
    }

    public void ClosePopups()
    {
        mainPopup.SetActive(false);
        helpPopup.SetActive(false);
        UpdateVisualStatus();
    }

    /// <summary>
    /// Users without a purchase go to the purchase screen. From the battleboard scene the current
    /// screen is replaced rather than stacked.
    /// </summary>
    public void PlayOnlineClick()
    {
        string sceneName = "StartWsGame";
        if (!LoginInfo.Instance.Purchased) sceneName = "PurchaseScreen";

        if (SceneManager.GetActiveScene().name.ToLower() == "battleboard")
            navManager.PopAndPushScreen(sceneName);
        else navManager.PushScreen(sceneName);
    }

    public void OnEnableCheckboxClick(bool value)
    {
        OnlineInformerSettings.EnableInBattleboard = !value;
    }

    private void ShowMainPopup()
    {
        helpPopup.SetActive(false);
        mainPopup.SetActive(true);
        // Reparenting to this object's parent and zeroing the local position puts the popup at
        // that parent's origin.
        mainPopup.transform.SetParent(transform.parent);
        mainPopup.transform.localPosition = Vector3.zero;
    }

    private void ShowHelpPopup()
    {
        mainPopup.SetActive(false);
        helpPopup.SetActive(true);
        helpPopup.transform.SetParent(transform.parent);
        helpPopup.transform.localPosition = Vector3.zero;
    }
}
