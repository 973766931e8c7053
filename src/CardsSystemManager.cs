/*
 * Turns a set of buttons off at once and back on after a real-time delay. DisableObjects also
 * cancels any pending enable and closes the card list. EnableObjects only schedules, and Update
 * enables the buttons on the first frame at or after that time. For example, EnableObjects(1)
 * called at 10 s turns them on once real time reaches 11 s.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CardsSystemManager : MonoBehaviour
{
    private static CardsSystemManager _instance;
    public static CardsSystemManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CardsSystemManager>();
            }
            return _instance;
        }
    }

    public Button[] buttons;

    /// <summary>
    /// -1 means no enable is pending.
    /// </summary>
    private float _enableIn = -1f;

    public void EnableObjects(float inTime = 1f)
    {
        _enableIn = Time.realtimeSinceStartup + inTime;
    }

    public void DisableObjects()
    {
        _enableIn = -1f;
        Array.ForEach(buttons, (b) =>
        {
            b.interactable = false;
        });
        BattleboardUIController.Instance.listCardsManager.Close();
    }

    void Update()
    {
        if (_enableIn != -1f && Time.realtimeSinceStartup >= _enableIn)
        {
            _enableIn = -1f;
            Array.ForEach(buttons, (b) =>
            {
                b.interactable = true;
            });
        }
    }
}
