using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameCore.GameplaySystem.Core;
using PixelShader2;
using com.belvaro;
using DG.Tweening;
using EpicTutorial;
using EpicTools;

public class NextGameButtonManager : MonoBehaviour
{
    public GameObject cameraButton;

    private void OnEnable()
    {
    }

    /// <summary>
    /// The camera button is shown again whenever this object is disabled.
    /// </summary>
    private void OnDisable()
    {
        cameraButton.SetActive(true);
    }

}
