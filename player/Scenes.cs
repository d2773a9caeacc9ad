/*
 * Builds the game's two levels in code and registers them in Host.levels under 0 and 1, where
 * Host.load and Application.LoadLevel find them. Each builder first creates the objects and
 * attaches their components, then sets the public references between the components. AddComponent
 * only queues a script, and its Awake and Start run on the first frame its object is active in the
 * hierarchy. The wiring is therefore in place before any script runs.
 */
using UnityEngine;

/// <summary>
/// The game's two scenes, built in code with their public fields wired as the Unity scenes would: level 0 the
/// startup scene, level 1 the main scene. The start and the tests register them for Application.LoadLevel.
/// </summary>
public static class Scenes
{
    public static void register()
    {
        // Host.load looks the builder up by level number, so this must run before the first load.
        Host.levels[0] = buildStartup;
        Host.levels[1] = buildMain;
    }

    /// <summary>
    /// An inactive object also hides its children: GameObject.Find skips them, and their scripts
    /// get no Awake or Start until the object is activated.
    /// </summary>
    static GameObject create(string name, GameObject parent = null, bool active = true)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.parent = parent ? parent.transform : null;
        gameObject.SetActive(active);
        return gameObject;
    }

    static void buildStartup()
    {
        Bootstrap bootstrap = create("bootstrap").AddComponent<Bootstrap>();
        ClientServerAPI api = create("api").AddComponent<ClientServerAPI>();
        GameObject remoteMessaging = create("remoteMessaging", null, false);
        remoteMessaging.AddComponent<Renderer>();
        create("hide");
        GameObject loginPanel = create("loginPanel");
        LoginPanelController panel = loginPanel.AddComponent<LoginPanelController>();
        // loginDidFail finds errorText by name under the panel and writes to its TextMesh;
        // enableAllChildren turns these four children on.
        create("errorText", loginPanel, false).AddComponent<TextMesh>();
        create("emailField", loginPanel, false);
        create("passwordField", loginPanel, false);
        create("loginButton", loginPanel, false);

        bootstrap.remoteMessaging = remoteMessaging;
        bootstrap.loginPanel = loginPanel;
        bootstrap.clientServerAPI = api;
        panel.clientServerAPI = api;
        panel.bootstrap = bootstrap;
    }

    static void buildMain()
    {
        GameObject scene = create("scene");
        ServerEventController events = create("events", scene).AddComponent<ServerEventController>();
        create("screenHide", scene);
        GameObject instructor = create("instructor", scene);
        create("body", instructor).AddComponent<SkinnedMeshRenderer>();
        GameObject scenery = create("scenery", scene);
        GameObject arCamera = create("ARCamera", scene, false);
        GameObject imageTarget = create("ImageTarget", scene, false);
        imageTarget.AddComponent<DefaultTrackableEventHandler>();
        create("marker", imageTarget);
        GameObject warningPopup = create("warningPopup", scene, false);
        GameObject surveyPanel = create("surveyPanel", scene, false);
        surveyPanel.AddComponent<surveyPanelResponder>();
        // setUpSurvey writes to the TextMesh on its own object, so both components must sit on
        // surveyPanel.
        surveyPanel.AddComponent<TextMesh>();

        // Level 1 gets its own api, because loading a level destroys every object of the startup
        // scene.
        ClientServerAPI api = create("api").AddComponent<ClientServerAPI>();
        api.serverEventController = events;
        ApplicationController app = create("app").AddComponent<ApplicationController>();
        app.skins = new[] { new AppSkin() };
        // The defaults in UserOptionsManager, English and Ambient, are among these names.
        app.languages = new[] { new LanguagePack { languageName = "English" }, new LanguagePack { languageName = "Spanish" } };
        app.soundPacks = new[] { new SoundPack { packName = "Ambient" }, new SoundPack { packName = "Piano" } };
        app.clientServerAPI = api;
        app.eventManager = events;
        app.notificationTarget = scene;
        app.warningPopupMessage = warningPopup;
        app.surveyPanel = surveyPanel;
        app.sceneObject = scenery;
        app.arCamObject = arCamera;
        app.imageTargetObjects = new[] { imageTarget };
        events.clientServerAPI = api;
        events.applicationController = app;
    }
}
