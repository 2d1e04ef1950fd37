// The start. It does the host's part for the first scene — what Boot.unity would hold — and runs the
// game's frames from it until the Login scene is active, the game's log printing as it goes.
using System;
using GarveVan.Boot;
using GarveVan.Core;
using GarveVan.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

Host.FrameStep = 0.1f;

var sessionPrefab = Host.Prefab("GameSession", go => go.AddComponent<GameSession>());
var uiPrefab = Host.Prefab("PersistentUI", go =>
{
    var manager = go.AddComponent<PersistentUIManager>();
    foreach (var field in new[] { "combatCanvas", "topBarCanvas", "gameplayCanvas", "socialCanvas", "notificationsCanvas", "indicatorsCanvas" })
    {
        var canvas = new GameObject(field).AddComponent<Canvas>();
        canvas.transform.SetParent(go.transform);
        Host.Set(manager, field, canvas);
    }
});

Host.RegisterScene("Boot", () =>
{
    new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

    var boot = new GameObject("BootController").AddComponent<BootController>();
    Host.Set(boot, "gameSessionPrefab", sessionPrefab);
    Host.Set(boot, "persistentUIPrefab", uiPrefab);

    var splash = new GameObject("Splash");
    var tagline = new GameObject("Tagline").AddComponent<TextMeshProUGUI>();
    tagline.transform.SetParent(splash.transform);
    var bootSplash = splash.AddComponent<BootSplash>();
    Host.Set(bootSplash, "canvasGroup", splash.AddComponent<CanvasGroup>());
    Host.Set(bootSplash, "taglineText", tagline);
});
Host.RegisterScene("Login", () => { });

SceneManager.LoadScene("Boot");
bool reached = Host.RunUntil(() => SceneManager.GetActiveScene().name == "Login", 120f);
Console.WriteLine(reached
    ? $"[Boot] Login-Szene aktiv nach {Time.time:F1} s Spielzeit (State: {GameStateManager.Instance.CurrentState})."
    : "[Boot] Login-Szene wurde nicht erreicht.");
return reached ? 0 : 1;
