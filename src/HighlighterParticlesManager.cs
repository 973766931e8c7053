/*
 * Tints the main frame particles by setting their start color, which applies to newly emitted
 * particles.
 */
using UnityEngine;

public class HighlighterParticlesManager : MonoBehaviour
{
    public ParticleSystem mainFrameParticles;

    public void SetColor(Color color)
    {
        mainFrameParticles.startColor = color;
    }

}
