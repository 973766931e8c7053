using com.belvaro;
using UnityEngine;

/// <summary>
/// Plays text animations one after another and removes each animation object when it is done.
/// </summary>
public class CardTextAnimator : MonoBehaviour
{
    public QualeniaAnimController controller;

    public void StartAnim(GameObject target, CardTextAnimation anim)
    {
        if (controller == null)
        {
            controller = GetComponent<QualeniaAnimController>() ?? gameObject.AddComponent<QualeniaAnimController>();
        }
        anim.SetTargetParameter(target);
        controller.Add(anim.CreateAnim());
        controller.Add(() => Destroy(anim.gameObject));
    }
}
