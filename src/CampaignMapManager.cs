/*
 * Builds and animates the campaign map view from the controller's current map. Init instantiates
 * the map's layout prefab and, after one frame, replaces each POIManager in the scene with a fresh
 * POI prefab at the same position, keyed by id. Roads, the boss and the position marker are then
 * placed from that dictionary, so it must be filled first. Road effects run only on roads touching
 * the current point. ProcessCurrentPoi folds any pending battle result or stored battle into the
 * current point, then reopens, resumes or reports it. DoMove animates the marker and then hands
 * control back to POIClick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EpicCampaignCore;
using com.belvaro;
using Newtonsoft.Json;
using UnityEngine;

public class CampaignMapManager : MonoBehaviour
{
    public GameObject PoisHolder;
    public GameObject roadsHolder;

    public GameObject roadPrefab;
    public GameObject bossPrefab;
    public GameObject currentPosPrefab;
    public GameObject poiPrefab;

    /// <summary>
    /// The position marker is created by the first ShowCurrentPosition call and reused afterwards.
    /// </summary>
    private GameObject _currentPos;

    /// <summary>
    /// Maps each POI id to its view; roads, the boss and the marker all take their positions from
    /// it.
    /// </summary>
    private Dictionary<int, POIManager> _poiManagers;

    public IEnumerator Init()
    {
        _poiManagers = new Dictionary<int, POIManager>();
        
        GameObject pois = Instantiate(CampaignController.Instance.GetPOIsPrefab());
        pois.transform.SetParent(PoisHolder.transform, false);
        yield return new WaitForEndOfFrame();

        //remove POIContainers from pois prefab, and add POIs to main map
        POIManager[] poiManagers = FindObjectsOfType<POIManager>();
        // FindObjectsOfType covers every active POIManager in the scene. This runs before the boss
        // and marker exist, so only layout POIs are replaced, and Destroy removes the originals at
        // the end of the frame.
        for (int i = 0; i < poiManagers.Length; i++)
        {
            GameObject poiObject = Instantiate(poiPrefab);
            poiObject.transform.SetParent(PoisHolder.transform, false);
            poiObject.transform.localPosition = poiManagers[i].transform.localPosition;
            poiObject.name = poiManagers[i].gameObject.name;
            POIManager poiManager = poiObject.GetComponent<POIManager>();
            poiManager.particlesSystemScaler.baseTransform = transform;
            poiManager.InitId();

            // Dictionary.Add throws if two POIs share an id.
            _poiManagers.Add(poiManager.id, poiManager);
            Destroy(poiManagers[i].gameObject);
        }


        //show roads
        foreach (Road road in CampaignController.Instance.campaign.CurrentMap.Roads)
        {
            BuildRoad(road);
        }

        //show BOSS POI 
        ShowBoss();

        //show current position
        ShowCurrentPosition();

        // Road effects are set before ProcessCurrentPoi, which may open a cutscene or start a
        // battle.
        RefreshRoadsEffects();

        ProcessCurrentPoi();
    }

    public IEnumerator DoMove(int poiId)
    {
        _currentPos.SetActive(true);

        // Every road animation stops while the marker travels.
        RefreshRoadsEffects(true);


        if (_currentPos == null)
        {
            QualeniaLogger.LogError("[DoMove] Current Position object is NULL");
            yield break;
        }

        POIManager pm = GetPOIManagerById(poiId);
        if (pm == null)
        {
            QualeniaLogger.LogError("[DoMove] Target Position object is NULL");
            yield break;
        }

        // A DOTween moves the marker to the target over 0.5 s, and the loop polls each frame until
        // the tween stops.
        var tw = _currentPos.transform.DOLocalMove(pm.transform.localPosition, 0.5f);

        while (tw.IsPlaying())
        {
            yield return new WaitForEndOfFrame();
        }

        // Snaps the marker to the new current point, which the controller has already saved, and
        // re-enables its roads.
        ShowCurrentPosition();

        RefreshRoadsEffects();

        CampaignController.Instance.POIClick(poiId);
    }

    public bool HasRoadToPOI(int id)
    {
        PointOfInterest current = GetCurrentPOI();

        // Roads count in both directions; a road from 3 to 5 matches when the current point is 5
        // and the id is 3, or the reverse.
        Road findRoads = CampaignController.Instance.campaign.CurrentMap.Roads.FirstOrDefault(r => r.PoiStart == id && r.PoiEnd == current.Id || r.PoiStart == current.Id && r.PoiEnd == id);

        return findRoads != null;
    }

    /// <summary>
    /// Logs a warning on null but still returns it.
    /// </summary>
    public PointOfInterest GetCurrentPOI()
    {
        PointOfInterest current = CampaignController.Instance.campaign.CurrentMap.CurrentPOI;

        if (current == null)
        {
            QualeniaLogger.LogWarning("[GetCurrentPOI] campaignMap.CurrentPOI is NULL");
        }
        return current;
    }

    private POIManager GetPOIManagerById(int id)
    {
        if (_poiManagers.ContainsKey(id))
        {
            return _poiManagers[id];
        }
        else
        {
            return null;
        }
    }


    /// <summary>
    /// Uses the boss prefab when the current point is the boss, but only when the marker is first
    /// created; later calls just move the existing marker.
    /// </summary>
    private void ShowCurrentPosition()
    {
        QualeniaLogger.Log("[ShowCurrentPosition]");
        GameObject addObject = currentPosPrefab;
        PointOfInterest currentPoi = GetCurrentPOI();
        QualeniaLogger.Log("[ShowCurrentPosition] currentPoi.Id = " + currentPoi.Id);
        if (currentPoi.Content.IsBoss)
        {
            addObject = bossPrefab;
        }

        if (_currentPos == null)
        {
            _currentPos = Instantiate(addObject);
            _currentPos.transform.SetParent(PoisHolder.transform, false);
        }

        POIManager poiCurrent = _currentPos.GetComponent<POIManager>();
        poiCurrent.particlesSystemScaler.baseTransform = transform;
        poiCurrent.id = currentPoi.Id;
        // The id and position come from the current point's entry in _poiManagers.
        _currentPos.transform.localPosition = _poiManagers[currentPoi.Id].transform.localPosition;

        //hide boss, if he is not current poi
        if (addObject == bossPrefab)
        {
            // A marker built from the boss prefab is deactivated here, and DoMove activates it
            // again when the next move begins.
            _currentPos.SetActive(false);
        } 
    }

    /// <summary>
    /// Pending data exists when a result string is set or a battle is stored. The point takes the
    /// result and the stored battle as its state, and both pending values are then cleared. A
    /// mid-battle reload keeps result "Started" with the state attached, so StartEncounter resumes.
    /// After a win, onGameEnd has already deleted the battle and set "won", so the result panel
    /// shows.
    /// </summary>
    private void ProcessCurrentPoi()
    {
        PointOfInterest currentPoi = GetCurrentPOI();

        AiSaveGame ai = CampaignController.Instance.GetLastEncounterState();

        //if we have not clear last poi state
        if (!String.IsNullOrEmpty(CampaignController.Instance.lastEncounterResult.StringValue) || ai != null)
        {
            PoiEncounterData pod = currentPoi.Content.EncounterData;

            //if was started encounter, set result
            if (pod != null && !String.IsNullOrEmpty(CampaignController.Instance.lastEncounterResult.StringValue))
            {

                pod = pod.SetResult(CampaignController.Instance.lastEncounterResult.StringValue);
            }
            //if an last encounter was saved 
            if (pod != null && ai != null)
            {
                pod = pod.SetState(ai);
            }


            currentPoi = currentPoi.SetPoiContent(currentPoi.Content.SetEncounterData(pod));
            CampaignController.Instance.UpdateCurrentPOI(currentPoi);

            //clear encounter result
            CampaignController.Instance.lastEncounterResult.StringValue = null;

            //delete game from game repository
            SaveGameRepository.DeleteGame("campaigngame");
            
        }

        //no additional encounter data - no encounters
        if (currentPoi.Content.EncounterData == null)
        {
            return;
        }

        Debug.LogWarning("currentPoi.Content.EncounterData.EncounterResult = " + currentPoi.Content.EncounterData.EncounterResult);

        // "Open" leads back to POIClick, which shows the cutscene; "Started" resumes or starts the
        // battle.
        if (currentPoi.Content.EncounterData.EncounterResult == "Open")
        {
            CampaignController.Instance.POIClick(currentPoi.Id);  
        }

        else if (currentPoi.Content.EncounterData.EncounterResult == "Started")
        {
            //start encounter
            CampaignController.Instance.StartEncounter(currentPoi);
        }

        else if (!String.IsNullOrEmpty(currentPoi.Content.EncounterData.EncounterResult))
        {
            // Any other non-empty result, such as "won", shows the result panel and reports the
            // result.
            CampaignUIController.Instance.panels.encounterResultPanel.Show(currentPoi);
            CampaignController.Instance.SaveEncounterResult(currentPoi);
        }
    }

    private void ShowBoss()
    {
        // Single throws unless exactly one point on the map is marked as the boss.
        PointOfInterest boss = CampaignController.Instance.campaign.CurrentMap.POIs.Single(p => 
            {
                bool r = true;
                return p.Content.IsBoss == r;
            }
        );

        GameObject bossObj = Instantiate(bossPrefab);
        bossObj.transform.SetParent(PoisHolder.transform, false);
        POIManager poiManager = bossObj.GetComponent<POIManager>();
        poiManager.particlesSystemScaler.baseTransform = transform;
        poiManager.id = boss.Id;
        // The boss object sits at the boss point's position.
        bossObj.transform.localPosition = _poiManagers[boss.Id].transform.localPosition;
    }

    /// <summary>
    /// Turns road animation off everywhere, then, unless stopAll is set, back on for the roads of
    /// the current point. Each road appears in the lists of both its end points.
    /// </summary>
    private void RefreshRoadsEffects(bool stopAll = false)
    {
        foreach (var currentRoad in _poiManagers)
        {
            for (int i = 0; i < currentRoad.Value.roads.Count; i++)
            {
                currentRoad.Value.roads[i].animationAllowed = false;
            }
        }


        if (stopAll) return;

        PointOfInterest currentPoi = GetCurrentPOI();
        
        for (int i = 0; i < _poiManagers[currentPoi.Id].roads.Count; i++)
        {
            _poiManagers[currentPoi.Id].roads[i].animationAllowed = true;
        }
    }

    private void BuildRoad(Road road)
    {
        Vector3 from = _poiManagers[road.PoiStart].transform.localPosition;
        Vector3 to = _poiManagers[road.PoiEnd].transform.localPosition;

        // atan2 gives the direction in degrees, and 360-(90-a) rotates it so the road's local y
        // axis points from start to end. A target straight up gives 90, then 360; a target to the
        // right gives 0, then 270.
        float angle = Mathf.Atan2(to.y - from.y, to.x - from.x) * 180 / Mathf.PI;
        angle = 360 - (90 - angle);

        GameObject roadObject = Instantiate(roadPrefab);
        roadObject.transform.SetParent(roadsHolder.transform, false);

        roadObject.transform.localPosition = from;
        roadObject.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        // The rect's height is set to the start-to-end distance.
        float rectHeight = Vector3.Distance(from, to);
        var rectTransform = roadObject.GetComponent<RectTransform>();

        rectTransform.sizeDelta = new Vector2(rectTransform.rect.width, rectHeight);

        RoadEffectManager effectsManager = roadObject.GetComponent<RoadEffectManager>();
        // The same effect manager is shared by both end points, so either point can switch it on.
        _poiManagers[road.PoiStart].roads.Add(effectsManager);
        _poiManagers[road.PoiEnd].roads.Add(effectsManager);
    }
}
