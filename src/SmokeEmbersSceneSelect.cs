/*
 * Button handlers, each replacing the current scene with one of three smoke demo scenes loaded by
 * name through SceneManager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SmokeEmbersSceneSelect : MonoBehaviour
{

    public void LoadSmokeDemo01()
    {
        // Load smoke_demo01.
        SceneManager.LoadScene("smoke_demo01");
    }

    public void LoadSmokeDemo02()
    {
        // Load smoke_demo02.
        SceneManager.LoadScene("smoke_demo02");
    }

    public void LoadSmokeDemo03()
    {
        // Load smoke_demo03.
        SceneManager.LoadScene("smoke_demo03");
    }
}
