using com.belvaro;
using UnityEngine;

/// <summary>
/// Scene reference to the animation controller that a component queues its animations on.
/// </summary>
public class QualeniaAnimHelper : MonoBehaviour
{
    public QualeniaAnimController controller;
}
