using epic.darkdraft;
using epicgameserver.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using darkdraft.ai;

// Debug widget for TESTING showing evaluation infos in the corner of each card depending on different information.
public class DraftCardEvalInfo : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text1;
    [SerializeField] private TextMeshProUGUI text2;
    [SerializeField] private TextMeshProUGUI text3;
    [SerializeField] private TextMeshProUGUI text4;

    public void SetEvalInfo(string t1, string t2, string t3, string t4)
    {
        text1.text = t1;
        text2.text = t2;
        text3.text = t3;
        text4.text = t4;
    }
}
