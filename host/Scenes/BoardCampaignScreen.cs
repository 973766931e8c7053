using System.Globalization;
using System.Linq;
using qualenia.cardsystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    /// <summary>
    /// "CampaignScreen" of the older screens: the campaign map (its points of interest, roads, the
    /// boss and the "you are here" marker), the cutscene panel of a point (fight, flee, rest) and
    /// the result panel of an encounter. Its battles go to the board through the older screen
    /// stack's hand-off, so the scene also has a Nav2Screen.
    /// </summary>
    public static class BoardCampaignScreen
    {
        public static void Register()
        {
            RegisterPoiPrefabs();
            SceneManager.RegisterScene("CampaignScreen", Build);
        }

        /// <summary>
        /// The maps' point prefabs (CampaignsMaps/POIs/POIsC..M..): each text asset there lists a
        /// point per line, "POI_<id> x y", the placeholders the map replaces with its points.
        /// </summary>
        private static void RegisterPoiPrefabs()
        {
            foreach (var text in Resources.LoadAll<TextAsset>("CampaignsMaps/POIs"))
            {
                var prefab = Resources.NewPrefab(text.name);
                foreach (var line in text.text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
                {
                    var parts = line.Split(' ');
                    var poi = Add<POIManager>(parts[0], prefab.transform);
                    poi.gameObject.AddComponent<RectTransform>();
                    poi.transform.localPosition = new Vector3(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), 0f);
                }
                Resources.RegisterAsset("CampaignsMaps/POIs/" + text.name, prefab);
            }
        }

        public static void Build()
        {
            var kit = new BoardKit();
            var screen = kit.Screen("Campaign", Nav2ScreenType.Screen);
            var root = screen.transform;
            screen.gameObject.AddComponent<CampaignStartPoint>();
            var ui = kit.Shared(screen.gameObject.AddComponent<CampaignUIController>());
            ui.navManager = MenuKit.OldNav;
            var campaign = kit.Shared(screen.gameObject.AddComponent<CampaignController>());
            kit.LeaveUnset(campaign, "campaign", "lastEncounterResult", "campaignDeck");
            Button("Back", root, screen.PopScreen, "Back");

            // The map: its points (click one next to you to walk there), roads and markers.
            var map = kit.Shared<CampaignMapManager>("Map", root);
            map.gameObject.AddComponent<RectTransform>();
            map.PoisHolder = Obj("Points", map.transform);
            map.roadsHolder = Obj("Roads", map.transform);
            map.poiPrefab = PointPrefab("Point", null);
            map.bossPrefab = PointPrefab("Boss", "Boss");
            map.currentPosPrefab = PointPrefab("YouAreHere", "You are here");
            map.roadPrefab = Resources.NewPrefab("Road");
            map.roadPrefab.AddComponent<RectTransform>();
            kit.Fill(map.roadPrefab.AddComponent<RoadEffectManager>(), 1);

            // A point's story: fight or flee an encounter, rest at a camp, visit a town.
            var panels = kit.Shared(screen.gameObject.AddComponent<CampaignPanelsManager>());
            ui.panels = panels;
            var cutscene = kit.Popup<CutscenePanel>("Cutscene", root);
            cutscene.titleText = Text("Title", cutscene.transform);
            cutscene.nameText = Text("Name", cutscene.transform);
            cutscene.contentText = Text("Story", cutscene.transform);
            cutscene.rulesTitleText = Text("RulesTitle", cutscene.transform, "Rules");
            cutscene.rule1Text = Text("Rule1", cutscene.transform);
            cutscene.rule2Text = Text("Rule2", cutscene.transform);
            cutscene.continueButton = BoardKit.TextButton("Continue", cutscene.transform, () => cutscene.DoAction(""), "Continue");
            cutscene.button1 = BoardKit.TextButton("Fight", cutscene.transform, () => cutscene.DoAction(""));
            cutscene.button2 = BoardKit.TextButton("Flee", cutscene.transform, cutscene.Button2);
            panels.cutscenePanel = cutscene;

            var result = kit.Popup<EncounterResultPanel>("EncounterResult", root);
            result.nameText = Text("Result", result.transform);
            result.contentText = Text("ResultStory", result.transform);
            result.continueButton = BoardKit.TextButton("Continue", result.transform, () => result.DoAction(""));
            result.button1 = BoardKit.TextButton("ResultButton1", result.transform, null);
            result.button2 = BoardKit.TextButton("ResultButton2", result.transform, null);
            panels.encounterResultPanel = result;

            // The older screens' popups (the first visit's notice).
            var popups = kit.Shared<PopupsManager>("Popups", root);
            var notice = kit.Popup<InfoMessagePopup>("InfoMessagePopup", popups.transform);
            notice.title = Text("NoticeTitle", notice.transform);
            notice.description = Text("Notice", notice.transform);
            notice.button = BoardKit.TextButton("Button1", notice.transform, null);
            notice.button2 = BoardKit.TextButton("Button2", notice.transform, null);
            notice.button2.gameObject.SetActive(false);
            ui.popups = popups;

            kit.FillAll(2);
            kit.CompleteAll(map.poiPrefab, map.bossPrefab, map.currentPosPrefab, map.roadPrefab);
            foreach (var closed in new GameObject[] { cutscene.gameObject, result.gameObject, notice.gameObject, popups.background })
            {
                closed.SetActive(false);
            }
        }

        /// <summary>
        /// A point of the map: clicking it walks there (or, where you stand, opens its story).
        /// </summary>
        private static GameObject PointPrefab(string name, string label)
        {
            var prefab = Resources.NewPrefab(name);
            prefab.AddComponent<RectTransform>();
            var poi = prefab.AddComponent<POIManager>();
            poi.particlesSystemScaler = prefab.AddComponent<ParticlesSystemScaler>();
            poi.particlesSystemScaler.particleSystemForScale = prefab.AddComponent<ParticleSystem>();
            prefab.AddComponent<Button>().onClick.AddPersistentListener(poi.Click);
            if (label != null)
            {
                Text(name + "Label", prefab.transform, label);
            }
            return prefab;
        }
    }
}
