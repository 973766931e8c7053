/*
 * Turns cameraButton back on whenever this object is disabled; enabling does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using com.belvaro;
using EpicTutorial;

public class NextGameButtonManager : MonoBehaviour
{
    public GameObject cameraButton;

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        cameraButton.SetActive(true);
    }

}
