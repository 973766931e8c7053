///////////////////////////////
///
/// HighlightParticlesSystemScaler
/// Script for scaling particles due to scale of card GameObject
///
//////////////////////////////

using UnityEngine;

public class HighlightParticlesSystemScaler : MonoBehaviour
{
    public ParticleSystem particleSystemForScale;

    private void Start()
    {
        // Runs after 0.1 s and is called by name as a string, so UpdateSize must keep this exact
        // name.
        Invoke("UpdateSize", 0.1f);
    }

    private void UpdateSize()
    {

        ViewCard parentViewCard = GetComponentInParent<ViewCard>();
        if (parentViewCard == null)
        {
            Debug.LogWarning("[HighlightParticlesSystemScaler] ViewCard not found in parent");
            return;
        }

        var partMain = particleSystemForScale.main;
        // Both multipliers scale by the card's X scale only, so a card at 0.5 halves particle
        // speed and size. Because they multiply, each run compounds the change.
        partMain.startSpeedMultiplier *= parentViewCard.transform.localScale.x;
        partMain.startSizeMultiplier *= parentViewCard.transform.localScale.x;
    }

}
