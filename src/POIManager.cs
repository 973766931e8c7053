/*
 * Links a map POI object to a numeric id and forwards clicks to CampaignController. InitId must
 * run first: for example, "POI_12" gives id 12. If parsing fails, an error is logged and id
 * becomes 0.
 */
using System.Collections.Generic;
using com.belvaro;
using UnityEngine;

public class POIManager : MonoBehaviour
{
    [HideInInspector]
    public int id;

    [HideInInspector]
    public List<RoadEffectManager> roads = new List<RoadEffectManager>();

    public ParticlesSystemScaler particlesSystemScaler;

    public void Click()
    {
        QualeniaLogger.Log("POI " + id + " clicked");

        CampaignController.Instance.POIClick(id);
    }

    public void InitId()
    {
        // Only a "POI_" prefix is removed, so a name like "POI12" fails to parse.
        if (gameObject.name.IndexOf("POI") != -1)
        {
            string number = gameObject.name.Replace("POI_", string.Empty);

            if (!int.TryParse(number, out id))
            {
                QualeniaLogger.LogError("[POIManager] [InitId] Cannot get id of POI [" + gameObject.name + "]");
            }
        }
    }
}
