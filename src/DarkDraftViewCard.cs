/*
 * Presents one CardData on a 3D card object. Setting Card renames the GameObject after the card,
 * applies the face texture from ArtResources and reports cards removed from game to the
 * Battleboard. The class also handles glow highlights, tint, rotation by card position, named
 * child prefabs and delayed self-destruction.
 */
using EpicServerCore;
using UnityEngine;

/// <summary>
/// This Class Will Handle Everything Related To Card Appearance
/// </summary>
public class DarkDraftViewCard : MonoBehaviour
{
	CardData _card;

	public CardData Card
	{
		get { return _card; }
		// Every assignment, including through UpdateCardData, runs UpdateView, which reads the
		// card's fields, so a non-null card is expected.
		set{ _card = value; UpdateView(); }
	}
	public GameObject cardObject;
	public Canvas cardInfoCanvas;
	public PrefabManager highlightPrefabManager;

	public TextMeshValueManagerUI offenceText;
	public TextMeshValueManagerUI currentDamageText;
	public TextMeshValueManagerUI currentDefenseText;
	public TextMeshValueManagerUI costText;
    public Transform tokenOffenceDefPos, tokenOriginalDefenseDefPos, tokenCurrentDamageDefPos;
    public GameObject[] prefabs;
	public EffectsManager effectsManager;
	public CardCountersManager countersManager;
	/// <summary>
	/// Taken lazily from the first material of cardObject's renderer, then reused by both the tint
	/// and the face texture.
	/// </summary>
	private Material _faceMaterial;

	void Awake()
	{
		// Must exist before AddPrefab or CleanFromPrefab run; it maps each prefab name to the
		// single instance created for it.
		_instantiatedPrefabs = new System.Collections.Generic.Dictionary<string, GameObject>();
	}

	public void UpdateCardData(CardData data)
	{
		Card = data;
	}

	public void HighlightOn(GameObject glowPrefab)
	{
		highlightPrefabManager.SetPrefab(glowPrefab);
	}

	public void HighlightOff()
	{
		highlightPrefabManager.Destroy();
	}

	public void SetCardColor(Color color)
	{
		if (_faceMaterial == null)
		{
			_faceMaterial = GetFaceMaterial();
		}
		_faceMaterial.color = color;
	}

	public void DestroyWithDelay(float time)
	{
		// Invoke calls the private parameterless Destroy by name after time seconds, removing this
		// card's whole GameObject.
		Invoke("Destroy", time);
	}

	private void UpdateView()
	{
		// Example: a card with StringId "X" and Id 7 names the object "X (7)".
		name = _card.StringId + " (" + _card.Id.ToString() + ")";
		SetCardFace(ArtResources.Instance.GetCardFace(_card.StringId));
		var showInfo = false;
		if (showInfo)
        {
            if (Card.Type == CardType.Champion)
            {
                offenceText.Show(_card.Offense.ToString());
                if (_card.Damage > 0)
                {
                    currentDamageText.Show(_card.Damage.ToString());
                }
                else
                {
                    currentDamageText.Hide();
                }
                currentDefenseText.Show(_card.Defense.ToString());

                if (Card.Is("Token"))
                {
                    offenceText.transform.localPosition = tokenOffenceDefPos.localPosition;
                    currentDamageText.transform.localPosition = tokenCurrentDamageDefPos.localPosition;
                    currentDefenseText.transform.localPosition = tokenOriginalDefenseDefPos.localPosition;
                }
            }
        }

		// A card shown while removed from game is reported to Battleboard for deduction.
		if (Card.Location == CardLocation.RemovedFromGame)
		{
			Battleboard.Instance.DeductTokenCards(new CardData[] { Card });
		}
	}

	private System.Collections.Generic.Dictionary<string, GameObject> _instantiatedPrefabs;
	private void AddPrefab(string name)
	{
		// Each name gets at most one instance, parented under cardObject without keeping its world
		// position.
		if (_instantiatedPrefabs.ContainsKey(name))
		{
			return;
		}
		var prefab = GetPrefabByName(name);
		if (prefab != null)
		{
			GameObject pref = Instantiate(prefab, Vector3.zero, Quaternion.identity);
			pref.transform.SetParent(cardObject.transform, false);
			_instantiatedPrefabs.Add(name, pref);
		}
	}

	private void CleanFromPrefab(string name)
	{
		if (_instantiatedPrefabs.ContainsKey(name))
		{
			Destroy(_instantiatedPrefabs[name]);
			_instantiatedPrefabs.Remove(name);
		}
	}

	private GameObject GetPrefabByName(string name)
	{
		// Matches on GameObject name in array order and returns the first hit; no match logs a
		// warning and returns null, which AddPrefab then skips.
		for (int i = 0; i < prefabs.Length; i++)
		{
			if (prefabs[i].name == name)
			{
				return prefabs[i];
			}
		}
		Battleboard.Instance.Logger.LogWarning("[ViewCard] [GetPrefabByName] cannot find prefab by name [" + name + "]");
		return null;
	}

	private void SetCardRotation(CardData cd)
	{
		// Expended yaws the card by -90°, Flipped by 180°, and Prepared resets it to no rotation;
		// other positions only log a warning and keep the current rotation.
		switch (cd.Position)
		{
			case CardPosition.Expended:
				RotateCardTo(Quaternion.Euler(0f, -90f, 0f));
				break;
			case CardPosition.Flipped:
				RotateCardTo(Quaternion.Euler(0f, 180f, 0f));
				break;
			case CardPosition.Prepared:
				RotateCardTo(Quaternion.identity);
				break;
			default:
				Battleboard.Instance.Logger.LogWarning("[ViewCard] [SetCardRotation] CardData.Position [" + cd.Position + "] is not recognized");
				break;
		}
	}

	private void RotateCardTo(Quaternion rotation)
	{
		cardObject.transform.localRotation = rotation;
	}

	private void SetCardFace(Texture2D texture)
	{
		if (_faceMaterial == null)
		{
			_faceMaterial = GetFaceMaterial();
		}
		_faceMaterial.mainTexture = texture;
	}

	private Material GetFaceMaterial()
	{
		// Renderer.materials returns this renderer's own material instances, so tint and texture
		// changes affect only this card.
		return cardObject.GetComponent<Renderer>().materials[0];
	}

	private void Destroy()
	{
		Destroy(gameObject);
	}
}
