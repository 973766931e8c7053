using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One item of the store page: shows the item the page describes and holds its buy button.
/// </summary>
public class StoreButtonManager : MonoBehaviour
{
    /// <summary>
    /// An item as the store page describes it, with its id on each platform's store.
    /// </summary>
    public class PurchaseInfo
    {
        public string stringEnum;
        public string titleName;
        public string description;
        public string defaultPrice;
        public string googleId;
        public string appleId;
        public uint steamAppId;
        public string purchaseId;
        public bool isOwned;

        public override string ToString()
        {
            return string.Format("{0} '{1}' {2} owned={3} purchaseid={4}", stringEnum, titleName, defaultPrice, isOwned, purchaseId);
        }
    }

    public Text titleText;
    public Text descriptionText;
    public Text priceText;
    public GameObject ownedObject;
    public Button buyButton;

    private PurchaseInfo _purchaseItem;

    public PurchaseInfo PurchaseItem
    {
        get { return _purchaseItem; }
        set
        {
            _purchaseItem = value;
            Show();
        }
    }

    private void Show()
    {
        if (titleText != null)
        {
            titleText.text = _purchaseItem.titleName;
        }
        if (descriptionText != null)
        {
            descriptionText.text = _purchaseItem.description;
        }
        if (priceText != null)
        {
            priceText.text = _purchaseItem.defaultPrice;
        }
        if (ownedObject != null)
        {
            ownedObject.SetActive(_purchaseItem.isOwned);
        }
        if (buyButton != null)
        {
            buyButton.interactable = !_purchaseItem.isOwned;
        }
    }
}
