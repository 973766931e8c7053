/*
 * Fills an area scaled to the parent rect with a random number of clouds that all drift in one
 * random direction, and re-spawns any cloud that leaves the area. Start scales the area and
 * schedules InitClouds 0.15 s later; until then Update does nothing because the list is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudsManager : MonoBehaviour
{
    public GameObject cloudBase;
    public Transform baseTransform;
    private List<CloudObjectManager> _cloudObjects;

    /// <summary>
    /// Base area at a reference height of 2048. A parent 1024 high gives k = 0.5 and an area of
    /// 1820.5 by 1024.
    /// </summary>
    private float xDelta = 3641;
    private float yDelta = 2048;

    private int _maxClouds;
    private int _maxSpeed;
    private Vector2 _moveDirection;

    void Start()
    {
        RectTransform parentRect = baseTransform.gameObject.GetComponent<RectTransform>();
        float k = parentRect.rect.height/2048f;

        xDelta *= k;
        yDelta *= k;

        Invoke("InitClouds", 0.15f);
    }

    private void InitClouds()
    {
        // The integer Range excludes its maximum, giving 4 to 24 clouds and speeds of 10 to 62.
        _maxClouds = Random.Range(4,25);
        _maxSpeed = Random.Range(10,63);
        float x = Random.Range(-1f,1f);
        float y = Random.Range(-1f,1f);
        // Keeps the y component from being exactly zero.
        if (y == 0)
        {
            y = 0.01f;
        }
        _moveDirection = new Vector2(x,y);


        _cloudObjects = new List<CloudObjectManager>();
        for (int i = 0; i < _maxClouds; i++)
        {
            AddCloud(true);
        }
    }

    private void AddCloud(bool initial = true)
    {

        GameObject cloudObject = Instantiate(cloudBase);
        cloudObject.transform.SetParent(transform, false);
        CloudObjectManager com = cloudObject.GetComponent<CloudObjectManager>();
        
        SetCloudStartSettings(com, initial);
        
        _cloudObjects.Add(com);
        com.gameObject.SetActive(true);
    }

    private void SetCloudStartSettings(CloudObjectManager com, bool initial)
    {
        // Clouds spawn 20% beyond the edge they move away from. With xDelta 3641 and rightward
        // motion, deltaX is -728.2; with leftward motion it is 4369.2.
        float deltaX = _moveDirection.x >= 0 ? xDelta * -0.2f : xDelta + xDelta * 0.2f;
        float deltaY = _moveDirection.y >= 0 ? yDelta * -0.2f : yDelta + yDelta * 0.2f;

        float additionalX = deltaX;
        float additionalY = deltaY;
        if (initial)
        {
            // For the first clouds, the other bound is the opposite edge, so they are spread
            // across the whole area. On re-spawn both bounds are equal, which pins that axis to
            // the entry edge.
            additionalX = deltaX > 0 ? xDelta * -0.2f : xDelta + xDelta * 0.2f;
            additionalY = deltaY > 0 ? yDelta * -0.2f : yDelta + yDelta * 0.2f;
        }

        float xMoveStrength = Mathf.Abs(_moveDirection.x);
        float yMoveStrength = Mathf.Abs(_moveDirection.y);

        float strengthDifference = Mathf.Abs(xMoveStrength - yMoveStrength);
        float px, py;
        // The integer draw runs from 1 to 99 against 50 + 50 × |x − y|. For direction (0.9, 0.1)
        // the threshold is 90, so the first branch is taken about a tenth of the time.
        if (Random.Range(1, 100) >= 50f + 50f*strengthDifference)
        {
            // high chance that cloud will appear on long side
            if (yMoveStrength <= xMoveStrength)
            {
                //left or right
                px = Random.Range(xDelta * -0.2f, xDelta + xDelta * 0.2f);
                py = Random.Range(Mathf.Min(deltaY, additionalY), Mathf.Max(deltaY, additionalY));
            }
            else
            {
                //top or down
                px = Random.Range(Mathf.Min(deltaX, additionalX), Mathf.Max(deltaX, additionalX));
                py = Random.Range(yDelta * -0.2f, deltaY + yDelta * 0.2f);
            }
        }
        else
        {
            if (xMoveStrength >= yMoveStrength)
            {
                //top or down
                px = Random.Range(Mathf.Min(deltaX, additionalX), Mathf.Max(deltaX, additionalX));
                py = Random.Range(yDelta * -0.2f, yDelta + yDelta * 0.2f);
            }
            else
            {
                //left or right
                px = Random.Range(xDelta * -0.2f, xDelta + xDelta * 0.2f);
                py = Random.Range(Mathf.Min(deltaY, additionalY), Mathf.Max(deltaY, additionalY));   
            }
        }


        com.transform.localPosition = new Vector3(px, py, 0);
        com.Init();
        com.SetSpeed(_maxSpeed*Random.Range(0.6f, 1f));
    }

    void Update()
    {
        if (_cloudObjects != null)
        {
            for (int i = 0; i < _cloudObjects.Count; i++)
            {
                if (_cloudObjects[i] != null)
                {
                    _cloudObjects[i].Move(_moveDirection);
                    var objectTransform = _cloudObjects[i].transform;
                    // The exit bound uses a 21% margin, just outside the 20% spawn margin, so a
                    // re-spawned cloud is not reset again at once.
                    if (objectTransform.localPosition.x > xDelta + xDelta * 0.21f || objectTransform.localPosition.y > yDelta + yDelta * 0.21f || objectTransform.localPosition.x < xDelta * -0.21f || objectTransform.localPosition.y < yDelta * -0.21f)
                    {
                        SetCloudStartSettings(_cloudObjects[i],false);
                    }
                }
            }
        }
    }
}
