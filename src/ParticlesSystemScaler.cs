/*
 * Scales a particle system to the height of a UI rect. Emission is switched off at Start, and a
 * coroutine waits one frame at a time until baseTransform is assigned. It then scales speed, size
 * and shape radius, sets the velocity-over-lifetime multipliers and switches emission back on.
 */
using UnityEngine;
using System.Collections;

public class ParticlesSystemScaler : MonoBehaviour {
    public ParticleSystem particleSystemForScale;
    public Transform baseTransform;

    void Start() {
        particleSystemForScale.enableEmission = false;
        StartCoroutine(UpdateSize());
    }

    private IEnumerator UpdateSize() {
        do {
            yield return new WaitForEndOfFrame();
        } while (baseTransform == null);

        var rt = baseTransform.gameObject.GetComponent<RectTransform>();
        // A rect height of 1024 gives 1024 / 2048 * 0.0075 = 0.00375.
        var multy = rt.rect.height / 2048 * 0.0075f;
        particleSystemForScale.startSpeed *= multy;
        particleSystemForScale.startSize *= multy;
        var shape = particleSystemForScale.shape;
        shape.radius *= multy;
        var velocityOverLifetime = particleSystemForScale.velocityOverLifetime;
        velocityOverLifetime.xMultiplier = multy;
        velocityOverLifetime.yMultiplier = multy;
        velocityOverLifetime.zMultiplier = multy;
        particleSystemForScale.enableEmission = true;
    }
}
