/*
 * Spawns a damage number by creating an instance from the dealDamageEffect prefab and showing the
 * value on its TextMeshValueManager.
 */
using com.belvaro;
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
    public PrefabManager dealDamageEffect;

    public void ShowDealDamageEffect(int value)
    {
        var go = dealDamageEffect.Instantiate();
        var tm = go.GetComponent<TextMeshValueManager>();
        tm.Show(value.ToString());
    }
}
