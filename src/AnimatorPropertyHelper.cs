using UnityEngine;

/// <summary>
/// Sets one integer parameter of an animator.
/// </summary>
public class AnimatorPropertyHelper : MonoBehaviour
{
    public Animator animator;
    public string propertyName;

    public void SetInt(int value)
    {
        if (animator == null) animator = GetComponent<Animator>();
        if (animator != null) animator.SetInteger(propertyName, value);
    }
}
