/*
 * Deactivates every object in the array when Apply is called.
 */
using UnityEngine;
using com.belvaro;


public class ResetOnInput : MonoBehaviour
{
    public GameObject[] objects;

    public void Apply()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            objects[i].SetActive(false);
        }
    }

}
