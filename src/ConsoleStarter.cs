/*
 * Spawns the console prefab as a child one second after Start, only when LoginInfo reports a dev
 * account.
 */
using UnityEngine;

public class ConsoleStarter : MonoBehaviour {


    public GameObject consolePrefab;
	// Use this for initialization
	void Start () {
        Invoke("CheckForDevAccess", 1);
	}

    void CheckForDevAccess()
    {
        if (LoginInfo.Instance.IsDev)
        {
            Instantiate(consolePrefab, transform);
        }
    }
}
