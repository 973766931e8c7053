/*
 * Keeps a stack of navigation entries and loads scenes as screens are pushed and popped. Plain
 * screens load additively over the current one, which is either deactivated or unloaded, while
 * levels replace every scene. A pushed entry gets its Scene only when the new scene's Nav2Screen
 * calls Initialize from Awake. A static lock makes a push or pop throw while another load runs,
 * and the helper coroutines or the next Initialize release it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace qualenia.cardsystem {

    [CreateAssetMenu(fileName = "UiNav2", menuName = "Nav2Manager")]
    public class Nav2Manager : ScriptableObject {

        /// <summary>
        /// Stack entry holding the scene name to load, the Scene once it has loaded, whether it was
        /// deactivated rather than unloaded when covered, its type, and its start action.
        /// </summary>
        private class NavItem {
            public string Name { get; set; }
            public Scene? Scene { get; set; }
            public bool IsHidden;
            public Nav2ScreenType ScreenType { get; set; }
            public Action<Nav2Screen> StartAction { get; set; }
        }

        private List<NavItem> _screenStack = new List<NavItem>();

        public GameObject[] Globals;

        private static Nav2ManagerHelper Helper;
        /// <summary>
        /// Static, so only the first Initialize sets up the root entry, the helper and the globals,
        /// and later calls just record their scene.
        /// </summary>
        private static bool GlobalInitialized = false;
        /// <summary>
        /// Set when a push or pop starts a load, and cleared when that load finishes or a new
        /// screen initializes.
        /// </summary>
        private static bool TransitionLock = false;
        private static Action<Nav2Screen> DefaultStartAction = (s) => s.DefaultStart();

        public void Initialize(Nav2Screen screen) {
            if (!GlobalInitialized) {
                com.belvaro.QualeniaLog.InitLogger();

                _screenStack.Add(new NavItem {
                    Name = screen.gameObject.scene.name,
                    Scene = screen.gameObject.scene,
                    ScreenType = screen.ScreenType,
                    StartAction = DefaultStartAction
                });

                var go = new GameObject("Nav2ManagerHelper");
                Helper = go.AddComponent<Nav2ManagerHelper>();
                Helper.Manager = this;

                GlobalInitialized = true;

                foreach (var global in Globals) {
                    UnityEngine.Object.DontDestroyOnLoad(GameObject.Instantiate(global));
                }
            } else {
                // Fills in the Scene of the entry pushed before this scene loaded, so a later pop
                // can unload or reactivate it.
                TopItem.Scene = screen.gameObject.scene;
            }

            // Clearing here also unlocks pops of a level, whose LoadScene has no coroutine to
            // clear the lock.
            TransitionLock = false;
        }

        public void ClearTransitionLock() {
            if (TransitionLock) {
                TransitionLock = false;
            }
        }

        public void StartScreen(Nav2Screen screen) {
            TopItem.StartAction(screen);
        }

        private Nav2Manager.NavItem TopItem {
            get {
                return _screenStack[_screenStack.Count - 1];
            }
        }

        /// <summary>
        /// Throws if a transition is still running, so a push or pop issued in the middle of a load
        /// fails before the stack changes.
        /// </summary>
        private void CheckAndSetTransitionLock() {
            if (TransitionLock) {
                throw new Exception("TransitionLock!");
            }

            TransitionLock = true;
        }

        public void PushScreen(string screen, Action<Nav2Screen> startAction = null, bool hide = false, Scene? toUnload = null) {
            CheckAndSetTransitionLock();
            var oldScene = toUnload == null ? TopItem.Scene.Value : toUnload.Value;
            // A hidden entry has its objects deactivated instead of unloaded, so a later pop just
            // switches them back on.
            TopItem.IsHidden = hide;
            _screenStack.Add(new NavItem {
                Name = screen,
                Scene = null,
                ScreenType = Nav2ScreenType.Screen,
                StartAction = startAction ?? DefaultStartAction
            });
            Helper.StartCoroutine(Helper.LoadScreenCoroutine(screen, oldScene, hide));
        }

        public void PushLevel(string screen, Action<Nav2Screen> startAction = null, bool async = false) {
            if (async) CheckAndSetTransitionLock();
            var oldSceneName = TopItem.Scene.Value.name;
            foreach (var item in _screenStack) {
                item.IsHidden = false;
            }
            _screenStack.Add(new NavItem {
                Name = screen,
                Scene = null,
                ScreenType = Nav2ScreenType.Level,
                StartAction = startAction ?? DefaultStartAction
            });
            if (async) {
                Helper.StartCoroutine(Helper.LoadLevelCoroutine(screen));
            } else {
                SceneManager.LoadScene(screen);
            }
        }

        public void PopScreen(Action onDone = null) {
            if (_screenStack.Count <= 1) {
                throw new Exception("Not enough screens to pop");
            }
            CheckAndSetTransitionLock();
            var oldItem = TopItem;
            _screenStack.RemoveAt(_screenStack.Count - 1);
            // A level replaced every scene, so the previous entry's scene is loaded again by name
            // in single mode.
            if (oldItem.ScreenType == Nav2ScreenType.Level) {
                SceneManager.LoadScene(TopItem.Name);
            } else {
                // The uncovered screen still exists in a deactivated state, so PopResult unloads
                // the popped scene, reactivates the uncovered one and then calls onDone, which the
                // other paths never call.
                if (TopItem.IsHidden) {
                    TopItem.IsHidden = false;
                    Helper.StartCoroutine(Helper.PopResult(oldItem.Scene.Value, TopItem.Scene.Value, onDone ?? (() => { })));
                } else {
                    Helper.StartCoroutine(Helper.LoadScreenCoroutine(TopItem.Name, oldItem.Scene.Value, false));
                }
            }
        }

        public void PopAndPushLevel(string screen, int screensToPop = 0, Action<Nav2Screen> startAction = null, bool async = false) {
            // Keeps the root entry, so with three entries 0 to 2 may be popped.
            if (screensToPop > (_screenStack.Count - 1) || screensToPop < 0) {
                throw new IndexOutOfRangeException($"Can not pop {screensToPop} item(s) from screen stack with {_screenStack.Count} item(s)");
            }
            for (var i = 0; i < screensToPop; ++i) {
                _screenStack.RemoveAt(_screenStack.Count - 1);
            }
            PushLevel(screen, startAction, async);
        }

        /// <summary>
        /// Entries are dropped without touching any scene, so the caller names the scene on screen
        /// to unload, because after the removal TopItem no longer holds it.
        /// </summary>
        public void PopAndPushScreen(string screen, Scene toUnload, int screensToPop = 0, Action<Nav2Screen> startAction = null, bool hide = false) {
            if (screensToPop > (_screenStack.Count - 1) || screensToPop < 0) {
                throw new IndexOutOfRangeException($"Can not pop {screensToPop} item(s) from screen stack with {_screenStack.Count} item(s)");
            }

            for (var i = 0; i < screensToPop; ++i) {
                _screenStack.RemoveAt(_screenStack.Count - 1);
            }
            PushScreen(screen, startAction, hide, toUnload);
        }

        /// <summary>
        /// Searches from the top for the nearest entry named sceneName. If none matches, index
        /// stays 0 and the stack returns to the root.
        /// </summary>
        public void PopUntil(string sceneName, Action onDone = null) {
            var index = 0;
            for (var i = _screenStack.Count - 1; i >= 0; --i) {
                if (_screenStack[i].Name == sceneName) {
                    index = i;
                    break;
                }
            }
            // Removes everything strictly between the target and the top, leaving the top for
            // PopScreen: for [A, B, C, D] and "B", index 1 removes C, and popping D then leaves B
            // on top.
            _screenStack.RemoveRange(index + 1, _screenStack.Count - 2 - index);
            PopScreen(onDone);
        }
    }

    public class Nav2ManagerHelper : MonoBehaviour {
        public Nav2Manager Manager;

        private void Awake() {
            DontDestroyOnLoad(this);
        }

        public IEnumerator LoadLevelCoroutine(string screen) {
            yield return SceneManager.LoadSceneAsync(screen, LoadSceneMode.Single);
            Manager.ClearTransitionLock();
            RefreshEventSystem();
        }

        /// <summary>
        /// With hide, the old scene's roots are switched off and the scene stays loaded. Otherwise
        /// the new scene loads, the lock clears, and only then is the old scene unloaded.
        /// </summary>
        public IEnumerator LoadScreenCoroutine(string screen, Scene unload, bool hide) {
            if (hide) {
                foreach (var go in unload.GetRootGameObjects()) {
                    go.SetActive(false);
                }
                yield return SceneManager.LoadSceneAsync(screen, LoadSceneMode.Additive);
                RefreshEventSystem();
                Manager.ClearTransitionLock();
            } else {
                yield return SceneManager.LoadSceneAsync(screen, LoadSceneMode.Additive);
                Manager.ClearTransitionLock();
                yield return SceneManager.UnloadSceneAsync(unload);
                RefreshEventSystem();
            }
        }

        public IEnumerator PopResult(Scene unload, Scene load, Action onDone) {
            yield return SceneManager.UnloadSceneAsync(unload);
            foreach (var go in load.GetRootGameObjects()) {
                go.SetActive(true);
            }
            Manager.ClearTransitionLock();
            RefreshEventSystem();
            onDone();
        }

        /// <summary>
        /// Toggles the active EventSystem off and on after the set of loaded scenes changes.
        /// </summary>
        private void RefreshEventSystem() {
            var eventSystem = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
            if (eventSystem != null) {
                eventSystem.gameObject.SetActive(false);
                eventSystem.gameObject.SetActive(true);
            }
        }
    }

}
