/*
 * Keeps the app's current workout, skin, language and sound pack, and passes every UI or state
 * change on to the scene by broadcasting named messages down the notificationTarget hierarchy;
 * DontRequireReceiver lets a message with no listener pass silently. Start sets defaults, adds the
 * WorkoutProcessor component and calls the server helpers. finishStartingApplication then builds
 * the first workout from the last performed session and announces appIsReady; it needs the
 * processor, so it must run after Start. The begin, pause, resume and stop handlers drive the
 * processor, and the askedFirst/askedSecond flags decide when the pre- and post-workout surveys
 * appear. Tracker events and the AR enter/exit coroutines move the instructor between a tracked
 * target and the normal scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ApplicationController : MonoBehaviour {
	
    const string app_name = "insomnia_yoga";

    /// <summary>
    /// Static, so the mode is shared by every instance and persists across scene loads; the
    /// property below only reads it.
    /// </summary>
    public static AppFeatureMode appFeatureMode_ = AppFeatureMode.full;      // Full by default
    public AppFeatureMode appFeatureMode {
        get { return appFeatureMode_; }
    }

    /// <summary>
    /// Static like the feature mode; the instance property is a read-only view of it.
    /// </summary>
    public static string version_ = "1.9";
    public string version {
        get { return version_; }
    }

    /// <summary>
    /// Persistent per-install id, read from PlayerPrefs in Start; unlike instance_app_id, it stays
    /// the same across launches.
    /// </summary>
    public string guid { get { return guid_; }}
    /// <summary>
    /// Holds the last submitted survey answer, or -1 after loadSurveyAnswers receives a negative
    /// count.
    /// </summary>
    public int preWorkoutSurveyResult { get { return preWorkoutSurveyResult_; } }
    public int postWorkoutSurveyResult { get { return postWorkoutSurveyResult_; } }
    /// <summary>
    /// Root of every broadcast here and parent of the instructor whenever no target is tracked; it
    /// must also contain a "screenHide" child for the AR transitions.
    /// </summary>
    public GameObject notificationTarget;

    // Customization
    public AppSkin[] skins;
    /// <summary>
    /// Used by Start to index skins, so it must lie inside that array.
    /// </summary>
    public int defaultSkinIndex;
    /// <summary>
    /// The setter broadcasts skinDidChange on every assignment, even when the same skin is set
    /// again.
    /// </summary>
    public AppSkin activeSkin {
        get { return activeSkin_; }
        set {
            activeSkin_ = value;
            notificationTarget.BroadcastMessage("skinDidChange", activeSkin_, SendMessageOptions.DontRequireReceiver);
        }
    }
    public AppSkin[] availableSkins {
        get { return skins; }
    }

    public LanguagePack[] languages;
    public int defaultLanguageIndex;

    private LanguagePack activeLanguage_;
    /// <summary>
    /// Unlike activeSkin, assigning here sends no message; languageDidChange does the broadcast.
    /// </summary>
    public LanguagePack activeLanguage {
        get { return activeLanguage_; }
        set { activeLanguage_ = value;  }
    }
    private AppSkin activeSkin_;

    public SoundPack[] soundPacks;
    private SoundPack activeSoundPack_;

    public GameObject warningPopupMessage;
    public TextAsset strings;

    public GameObject surveyPanel;

    public ClientServerAPI clientServerAPI;
    public ServerEventController eventManager;

    // Controlled workout
    private WorkoutProcessor 	workoutProcessor_;
    private Workout				activeWorkout_;
    private GameObject			activeScene_;
	
    /// <summary>
    /// Reading value.session for the log means a null workout throws before anything changes. A
    /// running workout, or any paused one, is reported stopped and ended before the swap. The new
    /// workout is broadcast only when its session has at least one exercise. This setter reads
    /// workoutProcessor_, so it fails before Start has added the processor.
    /// </summary>
    public Workout activeWorkout {
        get { return activeWorkout_; }
        set
        {
            Debug.Log("aw:" + value.session.scratchName);
            if ((activeWorkout_ != null && workoutProcessor_.processingState == WorkoutProcessingState.inprocess)
                || workoutProcessor_.processingState == WorkoutProcessingState.paused) {
                workoutDidStop(activeWorkout_);
                workoutProcessor_.end();
            }
		
            activeWorkout_ = value;
		
            // Notify all interested parties
            if (activeWorkout_.session.exercises.Count > 0) {
                notificationTarget.BroadcastMessage("workoutDidChange", activeWorkout_, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// The getter throws when no workout exists. The setter swaps the session on the current
    /// workout and then assigns the workout to itself, so the setter above runs again: it stops any
    /// running workout and rebroadcasts workoutDidChange. With no workout, the new session is
    /// dropped.
    /// </summary>
    public WorkoutSession activeSession {
        get { return activeWorkout_.session; }
        set {
            if (activeWorkout_ != null) {
                activeWorkout_.session = value;

                activeWorkout = activeWorkout_;
            }
        }
    }

    /// <summary>
    /// Coroutine form of the session setter; the session is applied at once, and the caller then
    /// waits one frame.
    /// </summary>
    public IEnumerator activateSession(WorkoutSession s) {
        activeSession = s;
        yield return 0;
    }
	
    /// <summary>
    /// Once both surveys have been asked, completion is broadcast and the stored post-workout
    /// result is passed through surveyAfterDidFinish again, which rebroadcasts it. Otherwise the
    /// post-workout survey is raised first, which marks it asked, and then completion is broadcast.
    /// </summary>
    private void workoutDidComplete(Workout workout)
    {
        if (askedFirst && askedSecond) //just finish surveys
        {
            Debug.Log("done asking");
            notificationTarget.BroadcastMessage("workoutDidComplete", workout, SendMessageOptions.DontRequireReceiver);
            surveyAfterDidFinish(postWorkoutSurveyResult_);
        }
        else
        {
            bringUpSurvey(false);
            notificationTarget.BroadcastMessage("workoutDidComplete", workout, SendMessageOptions.DontRequireReceiver);
        }
	
    }
	
    void didCloseWarningPopupMessage()
    {
        // Destroys the popup instead of hiding it; finishStartingApplication only shows it on a
        // first run, and it clears that flag before doing so.
        GameObject.Destroy(warningPopupMessage);
    }

    /// <summary>
    /// Copies the stored visual cue and audio theme preferences into a new options object for
    /// createWorkout.
    /// </summary>
    private WorkoutOptions workoutOptionsFromUserOptions()
    {
        UserOptionsManager om = UserOptionsManager.sharedManager;
        return new WorkoutOptions
		{
			primaryVisualCue = om.primaryVisualCue,
			audioTheme = om.audioTheme
		};
    }
	
    String getAppUniqueId()
    {
        // A new GUID is created on every call but is only kept when "instanceid" is missing.
        // Writing the value back stores it on the first run, so later calls return the same id.
        String guid = PlayerPrefs.GetString("instanceid", System.Guid.NewGuid().ToString());
        PlayerPrefs.SetString("instanceid", guid);
        return guid;
    }

    /// <summary>
    /// Subscribing to the static tracker events keeps a reference to this component, which is why
    /// OnDestroy removes the handlers. If no object named "instructor" is active, instructorObject_
    /// stays null, and the button and tracker handlers that use it will fail.
    /// </summary>
    void Awake()
    {
        activeLanguage_ = languages[languageIndexFromName(UserOptionsManager.sharedManager.language)];
        DefaultTrackableEventHandler.foundTracker += trackerFound;
        DefaultTrackableEventHandler.lostTracker += trackerLost;
        instructorObject_ = GameObject.Find("instructor");
    }

    void OnDestroy()
    {
        // Without this, the static events would keep calling the handlers of a destroyed
        // component.
        DefaultTrackableEventHandler.foundTracker -= trackerFound;
        DefaultTrackableEventHandler.lostTracker -= trackerLost;
    }

    /// <summary>
    /// Unity runs this as a coroutine. All setup happens before the single yield, so the processor
    /// exists once the first frame of Start has run.
    /// </summary>
    public IEnumerator Start()
    {
        askedFirst = false;
        askedSecond = false;
        firstTimeARSetup_ = true;

        // A fresh id for each launch, unlike guid_, which is kept across launches.
        instance_app_id = System.Guid.NewGuid().ToString();

        guid_ = getAppUniqueId();

        // Set defaults
        activeSkin		= skins[defaultSkinIndex];
        // initApplicationSettings on the next line replaces this default with the language stored
        // in the user options.
        activeLanguage	= languages[defaultLanguageIndex];
        initApplicationSettings();

        // Workout processor
        workoutProcessor_ = (WorkoutProcessor)gameObject.AddComponent("WorkoutProcessor");
        workoutProcessor_.notificationTarget = notificationTarget;

        clientServerAPI.setUpInformation();
        eventManager.getPreferencesFromServer();

        yield return 0;
    }

    /// <summary>
    /// Follows the device into either landscape orientation, writing Screen.orientation only when
    /// it differs; portrait, face-up and face-down readings leave it unchanged.
    /// </summary>
    void FixedUpdate() {
        if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft
            && Screen.orientation != ScreenOrientation.LandscapeLeft) {

            Screen.orientation = ScreenOrientation.LandscapeLeft;
        }

        if (Input.deviceOrientation == DeviceOrientation.LandscapeRight
            && Screen.orientation != ScreenOrientation.LandscapeRight) {

            Screen.orientation = ScreenOrientation.LandscapeRight;
        }
    }

    void Update() {
        // On Android the back button is reported as Escape, so pressing it quits the app.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    public IEnumerator finishStartingApplication()
    {
        // Waits a frame before building the workout, so other components that start in the same
        // frame can finish first.
        yield return 1;
        // Set up a workout and kick off
        WorkoutOptions options 		= workoutOptionsFromUserOptions();
        WorkoutSession session 		= WorkoutSessionLibrary.sharedManager.getLastPerformedSession();
        activeWorkout	= WorkoutManager.sharedManager.createWorkout(session, options);

        yield return 1;

        // A missing key reads as 1, so the popup shows on the first run only; the flag is cleared
        // before the popup is shown.
        if (PlayerPrefs.GetInt("first_time_run", 1) == 1)
        {
            PlayerPrefs.SetInt("first_time_run", 0);
            warningPopupMessage.SetActiveRecursively(true);
        }

        notificationTarget.BroadcastMessage("appIsReady", null, SendMessageOptions.DontRequireReceiver);
        notificationTarget.BroadcastMessage("activateSetters", SendMessageOptions.DontRequireReceiver);
        yield return 0;
    }

    public void initApplicationSettings()
    {
        // The stored music style and language must match the name of a pack or language. A lookup
        // miss returns -1, and indexing with -1 throws.
        activeSoundPack_ = soundPacks[soundPackIndexFromName(UserOptionsManager.sharedManager.musicStyle)];
        activeLanguage_ = languages[languageIndexFromName(UserOptionsManager.sharedManager.language)];

        // Broadcasting the stored volumes and music style brings listeners in line with the saved
        // options at startup.
        notificationTarget.BroadcastMessage("foregroundVolumeDidChange", UserOptionsManager.sharedManager.foregroundVolume, SendMessageOptions.DontRequireReceiver);
        notificationTarget.BroadcastMessage("backgroundVolumeDidChange", UserOptionsManager.sharedManager.backgroundVolume, SendMessageOptions.DontRequireReceiver);
        notificationTarget.BroadcastMessage("musicStyleDidChange", activeSoundPack_, SendMessageOptions.DontRequireReceiver);
    }

    public void workoutDidEnd(Workout workout) {
        notificationTarget.BroadcastMessage("workoutDidEnd", activeWorkout_, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// surveyPanel must carry a surveyPanelResponder, or GetComponent returns null and the call
    /// throws.
    /// </summary>
    void workoutDidStop(Workout workout) {
        notificationTarget.BroadcastMessage("workoutDidStop", activeWorkout_, SendMessageOptions.DontRequireReceiver);
        surveyPanel.GetComponent<surveyPanelResponder>().workoutStopped();
    }

    void loadCamerasFromString(String cameraSettingsString)
    {
    }
	
	
    /// <summary>
    /// The three camera handlers only pass the button press on as a broadcast with no argument.
    /// </summary>
    void didSelectCameraLeft() {
        notificationTarget.BroadcastMessage("cameraAngleWasDecremented", null, SendMessageOptions.DontRequireReceiver);
    }
	
    void didSelectCameraRight() {
        notificationTarget.BroadcastMessage("cameraAngleWasIncremented", null, SendMessageOptions.DontRequireReceiver);
    }
	
    void didSelectCameraReset() {
        notificationTarget.BroadcastMessage("cameraAngleWasReset", null, SendMessageOptions.DontRequireReceiver);
    }
	
    /// <summary>
    /// Both skip handlers pass straight to the processor, which must already exist.
    /// </summary>
    void skipPrevButtonWasSelected() {
        workoutProcessor_.skipPrevExercise();
    }
	
    void skipNextButtonWasSelected() {
        workoutProcessor_.skipNextExercise();
    }
	
    /// <summary>
    /// The loop stops at the first match because of idx == -1 in its condition, so a repeated name
    /// resolves to its first entry. For example, with packs [calm, rain] and "rain", i=0 misses,
    /// i=1 sets idx=1 and the loop ends; a missing name returns -1.
    /// </summary>
    int soundPackIndexFromName(string nm) {
        int idx = -1;
        for (int i = 0; idx == -1 && i < soundPacks.Length; ++i)
        {
            if (soundPacks[i].packName == nm)
            {
                idx = i;
            }
        }
        return idx;
    }

    /// <summary>
    /// Same first-match search as soundPackIndexFromName, over language names; it returns -1 when
    /// nothing matches.
    /// </summary>
    int languageIndexFromName(string nm) {
        int idx = -1;
        for (int i = 0; idx == -1 && i < languages.Length; ++i)
        {
            if (languages[i].languageName == nm)
            {
                idx = i;
            }
        }
        return idx;
    }

    // Interface state change notifications

    public void languageDidChange(string lang) {
        // An unknown name changes nothing at all; only a match updates the active language, the
        // stored option and the broadcast.
        int idx = languageIndexFromName(lang);

        if (idx != -1) {
            activeLanguage = languages[idx];
            UserOptionsManager.sharedManager.language = lang;
            notificationTarget.BroadcastMessage("languageDidChange", activeLanguage_, SendMessageOptions.DontRequireReceiver);
        }
    }
	
    public void startWorkout()
    {
        // The start time is stored as a local-time string in the current culture's format.
        PlayerPrefs.SetString("workoutStartTime", DateTime.Now.ToString());
		
        if (activeWorkout != null) {
            workoutProcessor_.begin(activeWorkout, 0);
        }
    }
	
    public void beginButtonWasSelected()
    {
        // The instructor's renderer is disabled while in AR mode with no tracked target, so begin
        // does nothing then.
        SkinnedMeshRenderer instructorRen = instructorObject_.GetComponentInChildren<SkinnedMeshRenderer>();

        // First press: askedFirst is false, so nothing starts, and bringUpSurvey(true) shows the
        // pre-workout survey and sets askedFirst. Later presses start the workout if the
        // instructor is visible, and bringUpSurvey then shows nothing.
        if (askedFirst && instructorRen.enabled)
        {
            startWorkout();
        }

        bringUpSurvey(true);
    }
	
    public void pauseButtonWasSelected()
    {
        // Pausing has an effect only while the processor is in process.
        if (activeWorkout != null && workoutProcessor_.processingState == WorkoutProcessingState.inprocess) {
            workoutProcessor_.pause();
        }
    }
	
    public void resumeButtonWasSelected()
    {
        SkinnedMeshRenderer instructorRen = instructorObject_.GetComponentInChildren<SkinnedMeshRenderer>();

        // Resuming needs a paused processor and a visible instructor, so in AR mode it waits until
        // a target is found again.
        if (activeWorkout != null && instructorRen.enabled && workoutProcessor_.processingState == WorkoutProcessingState.paused) {
            workoutProcessor_.resume();
        }
    }

    void exitArButtonWasSelected()
    {
        // Starting by name lets the coroutine be stopped later by the same name.
        StartCoroutine("closeAREnvironment");
    }

    IEnumerator closeAREnvironment()
    {
        // Throws if notificationTarget has no direct child named "screenHide".
        GameObject hider = notificationTarget.transform.FindChild("screenHide").gameObject;
        float time = 1f;
        firstTimeARSetup_ = false;

        // The workout is paused before the scene swap, so it does not run on during the
        // transition.
        pauseButtonWasSelected();

        iTween.ScaleTo(hider, iTween.Hash("z", 1.241232, "time", time, "easetype", iTween.EaseType.linear));
        // The extra 0.25 s makes sure the tween has finished before the scene is swapped.
        yield return new WaitForSeconds(time + .25f);

        notificationTarget.BroadcastMessage("exitARButtonHit", SendMessageOptions.DontRequireReceiver);

        arCamObject.SetActive(false);
        sceneObject.SetActive(true);
        // Taking the instructor off the tracked target keeps it from following AR targets in the
        // normal scene.
        instructorObject_.transform.parent = notificationTarget.transform;
        instructorObject_.SetActive(true);

        Renderer[] renders = instructorObject_.GetComponentsInChildren<Renderer>();

        foreach(Renderer rend in renders)
        {
            rend.enabled = true;
        }

        // Resets the child scale that trackerFound halved while the instructor was attached to a
        // target.
        for (int i = 0; i < instructorObject_.transform.childCount; ++i)
        {
            instructorObject_.transform.GetChild(i).localScale = new Vector3(1, 1, 1);
        }
        yield return 1;

        // Reverses the hider tween over one second, after waiting one frame so the swapped scene
        // has rendered.
        iTween.ScaleTo(hider, iTween.Hash("z", 0f, "time", 1f, "easetype", iTween.EaseType.linear));
    }

    void enterArButtonWasSelected()
    {
        StartCoroutine("setUpAREnvironment");
    }

    void trackerFound(GameObject gObj)
    {
        // The instructor becomes a child of the target, so its own children are among the
        // grandchildren scaled below.
        instructorObject_.transform.parent = gObj.transform;

        Renderer[] renders = instructorObject_.GetComponentsInChildren<Renderer>();

        foreach (Renderer rend in renders)
        {
            rend.enabled = true;
        }
        for (int i = 0; i < gObj.transform.childCount; ++i)
        {
            for (int j = 0; j < gObj.transform.GetChild(i).childCount; ++j)
            {
                // Each grandchild takes half the target's scale; a target at (2,2,2) gives
                // grandchildren (1,1,1).
                gObj.transform.GetChild(i).GetChild(j).localScale = gObj.transform.localScale / 2;
            }
        }
    }

    void trackerLost(GameObject gObj)
    {
        // Guards against the case where Awake found no instructor.
        if (instructorObject_ != null)
        {
            // Passing true also collects renderers on inactive children, so every part of the
            // instructor is hidden.
            Renderer[] renders = instructorObject_.GetComponentsInChildren<Renderer>(true);

            foreach (Renderer rend in renders)
            {
                rend.enabled = false;
            }

            for (int i = 0; i < gObj.transform.childCount; ++i)
            {
                for (int j = 0; j < gObj.transform.GetChild(i).childCount; ++j)
                {
                    gObj.transform.GetChild(i).GetChild(j).localScale = new Vector3(1, 1, 1);
                }
            }

            // The instructor is re-parented only after the scales are reset, while its children
            // are still the target's grandchildren; the workout is then paused.
            instructorObject_.transform.parent = notificationTarget.transform;
            pauseButtonWasSelected();
        }
    }

    IEnumerator setUpAREnvironment()
    {
        // Waits one frame before starting the transition.
        yield return 0;

        GameObject hider = notificationTarget.transform.FindChild("screenHide").gameObject;
        float time = 1f;

        pauseButtonWasSelected();

        iTween.ScaleTo(hider, iTween.Hash("z", 1.241232, "time", time, "easetype", iTween.EaseType.linear));
        yield return new WaitForSeconds(time + .25f);

        notificationTarget.BroadcastMessage("enterArButtonHit", SendMessageOptions.DontRequireReceiver);

        arCamObject.SetActive(true);

        foreach (GameObject gObj in imageTargetObjects)
        {
            gObj.SetActive(true);
        }

        // The instructor stays hidden until trackerFound turns its renderers back on.
        Renderer[] rendererComponents = instructorObject_.GetComponentsInChildren<Renderer>();

        foreach (Renderer component in rendererComponents)
        {
            component.enabled = false;
        }

        sceneObject.SetActive(false);
        yield return 1;

        iTween.ScaleTo(hider, iTween.Hash("z", 0f, "time", 1f, "easetype", iTween.EaseType.linear));
    }

    public void stopButtonWasSelected()
    {
        // Reports the stop, including to the survey panel, before ending the processor; with no
        // workout it does nothing.
        if (activeWorkout != null) {
            workoutDidStop(activeWorkout);
            workoutProcessor_.end();
        }
    }

    public void bringUpSurvey(bool preSurvey)
    {
        // The panel opens only if that survey has not been asked yet, but the matching flag is set
        // either way. It receives answerNumber and question, which are 0 and null if the loaders
        // never ran.
        if ((preSurvey && !askedFirst) || (!preSurvey && !askedSecond))
        {
            surveyPanel.SetActiveRecursively(true);
            surveyPanel.GetComponent<surveyPanelResponder>().setUpSurvey(answerNumber, question);
        }

        if (preSurvey)
        {
            askedFirst = true;
        }
        else
        {
            askedSecond = true;
        }
    }

    public void surveyAfterDidFinish(int result)
    {
        // Setting askedSecond means that, once askedFirst is also set, workoutDidComplete takes
        // its no-survey branch.
        postWorkoutSurveyResult_ = result;
        notificationTarget.BroadcastMessage("postWorkoutSurveyComplete", result, SendMessageOptions.DontRequireReceiver);
        askedSecond = true;
    }

    public void surveyBeforeDidFinish(int result)
    {
        // Does not touch the flags, because bringUpSurvey(true) already set askedFirst.
        preWorkoutSurveyResult_ = result;
        notificationTarget.BroadcastMessage("preWorkoutSurveyComplete", result, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Each settings handler saves the value in the user options first and then rebroadcasts it.
    /// </summary>
    public void foregroundVolumeDidChange(float level) {
        UserOptionsManager.sharedManager.foregroundVolume = level;
        notificationTarget.BroadcastMessage("foregroundVolumeDidChange", level, SendMessageOptions.DontRequireReceiver);
    }

    public void backgroundVolumeDidChange(float level) {
        UserOptionsManager.sharedManager.backgroundVolume = level;
        notificationTarget.BroadcastMessage("backgroundVolumeDidChange", level, SendMessageOptions.DontRequireReceiver);
    }

    public void chimeAtEndOfWorkoutDidChange(bool shouldChime) {
        // The option is stored as an int: 1 for true, 0 for false.
        UserOptionsManager.sharedManager.chimeAtEndOfWorkout = shouldChime ? 1 : 0;
        notificationTarget.BroadcastMessage("chimeAtEndOfWorkoutDidChange", shouldChime, SendMessageOptions.DontRequireReceiver);
    }

    public void chimeBetweenExerciseDidChange(bool shouldChime) {
        UserOptionsManager.sharedManager.chimeBetweenExercise = shouldChime ? 1 : 0;
        notificationTarget.BroadcastMessage("chimeBetweenExerciseDidChange", shouldChime, SendMessageOptions.DontRequireReceiver);
    }

    public void voiceBetweenExerciseDidChange(bool cue) {
        UserOptionsManager.sharedManager.voiceOverEnabled = cue;
        notificationTarget.BroadcastMessage("voiceOverDidChange", cue, SendMessageOptions.DontRequireReceiver);
    }

    public void musicStyleDidChange(string style) {
        UserOptionsManager.sharedManager.musicStyle = style;
        // The style is saved before the lookup, so a name that matches no pack stays stored even
        // though the -1 index throws.
        activeSoundPack_ = soundPacks[soundPackIndexFromName(UserOptionsManager.sharedManager.musicStyle)];
        notificationTarget.BroadcastMessage("musicStyleDidChange", activeSoundPack_, SendMessageOptions.DontRequireReceiver);
    }
    public void poseModeDidChangeForExerciseAtIndex(WorkoutExercise ex, int index, int mode) {
        // The changed array is written back through the setter rather than relying on the in-place
        // change alone; index must lie inside the array.
        int[] modes = UserOptionsManager.sharedManager.exerciseModes;
        modes[index] = mode;
        UserOptionsManager.sharedManager.exerciseModes = modes;
        // Assigning activeSession stops any running workout and rebroadcasts workoutDidChange with
        // the rebuilt session.
        activeSession = WorkoutSessionLibrary.sharedManager.sessionWithDifficultyAndExerciseMode(UserOptionsManager.sharedManager.breathingDifficulty, UserOptionsManager.sharedManager.exerciseModes);
        notificationTarget.BroadcastMessage("posesDidChange", SendMessageOptions.DontRequireReceiver);
    }
    public void breathingDifficultyDidChange(int level) {
        UserOptionsManager.sharedManager.breathingDifficulty = level;
        // The new session is built from the new level and the stored exercise modes.
        activeSession = WorkoutSessionLibrary.sharedManager.sessionWithDifficultyAndExerciseMode(level, UserOptionsManager.sharedManager.exerciseModes);
        notificationTarget.BroadcastMessage("breathingDifficultyDidChange", level, SendMessageOptions.DontRequireReceiver);
    }
    public void workoutLevelDidChange(int level) {
        // The course settings and the opacity below are only saved; nothing is broadcast.
        UserOptionsManager.sharedManager.workoutLevel = level;
    }
    public void workoutPattern_CourseDidChange(int pattern) {
        UserOptionsManager.sharedManager.workoutPattern_course = pattern;
    }
    public void workoutTiming_CourseDidChange(int timing) {
        UserOptionsManager.sharedManager.workoutTiming_course = timing;
    }
    public void workoutDuration_CourseDidChange(int duration) {
        UserOptionsManager.sharedManager.workoutDuration_course = duration;
    }

    public void anatomicalOpacityDidChange(float opacity) {
        UserOptionsManager.sharedManager.anatomicalOpacity = opacity;
    }

    public void poseInfoWillAppear() {
        notificationTarget.BroadcastMessage("poseInfoWillAppear", SendMessageOptions.DontRequireReceiver);
        // The listeners are told first and the workout is stopped after; on disappearance the
        // order is reversed.
        stopButtonWasSelected();
    }

    public void poseInfoDidAppear(String index) {
        notificationTarget.BroadcastMessage("poseInfoDidAppear", index, SendMessageOptions.DontRequireReceiver);
        notificationTarget.BroadcastMessage("poseInfoWillShowPose", index, SendMessageOptions.DontRequireReceiver);
    }

    public void poseInfoWillDisappear() {
        stopButtonWasSelected();
        notificationTarget.BroadcastMessage("poseInfoWillDisappear", SendMessageOptions.DontRequireReceiver);
    }

    public void poseInfoDidDisappear() {
        notificationTarget.BroadcastMessage("poseInfoDidDisappear", SendMessageOptions.DontRequireReceiver);
    }

    public void detailDifficultyWasChange(int index)
    {
        // Listeners receive detailDifficultyWasChanged, a name that differs from this handler's
        // own.
        notificationTarget.BroadcastMessage("detailDifficultyWasChanged", index, SendMessageOptions.DontRequireReceiver);
    }

    public void delayDidChange(int index)
    {
        UserOptionsManager.sharedManager.delay = index;
        notificationTarget.BroadcastMessage("delayDidChange", index, SendMessageOptions.DontRequireReceiver);
        // Rebuilt after the delay is stored, from the stored difficulty and modes.
        activeSession = WorkoutSessionLibrary.sharedManager.sessionWithDifficultyAndExerciseMode(UserOptionsManager.sharedManager.breathingDifficulty, UserOptionsManager.sharedManager.exerciseModes);
    }

    void loadSurveyAnswers(int num)
    {
        answerNumber = num;
        // A negative count turns surveys off: both flags are set and both results become -1, so
        // the first begin press starts the workout.
        if (num < 0)
        {
            askedFirst = true;
            askedSecond = true;
            preWorkoutSurveyResult_ = -1;
            postWorkoutSurveyResult_ = -1;
        }
    }

    void loadSurveyQuestion(string question_)
    {
        question = question_;
    }

    public string getEmail()
    {
        return clientServerAPI.getUsername();
    }

    private int preWorkoutSurveyResult_;
    private int postWorkoutSurveyResult_;
    private int answerNumber;
    private string question;
    /// <summary>
    /// Reset only in Start; after that, each flag only ever becomes true.
    /// </summary>
    private bool askedFirst = false;
    private bool askedSecond = false;
    /// <summary>
    /// Its parent moves between a tracked target and notificationTarget.
    /// </summary>
    private GameObject instructorObject_;
    public GameObject sceneObject;
    public GameObject arCamObject;
    public GameObject[] imageTargetObjects;

    public string instance_app_id;
    private string guid_;

    private bool firstTimeARSetup_;
}
