/*
 * Drives the main scene through the controllers' public methods and SendMessage taps after a
 * subscribed login, checking the workout state, the surveys, the settings, AR mode and
 * ClientServerAPI round trips against the in-process server. The features passed to enterMainScene
 * become the app's subscription and set up the surveys; the tests expect a survey_answers of -1 to
 * turn them off. Results are read from the processor's state on "app", the options manager, the
 * server's own dictionaries and the text the scripts print to output. Dates come from the local
 * clock so that log queries match the events stamped today.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JsonFx.Json;
using UnityEngine;
using Xunit;

public class MainSceneTests : GameTest
{
    private static string today { get { return DateTime.Now.ToString("yyyy-MM-dd"); } }
    /// <summary>
    /// Month, day and year without padding, joined by slashes: the key under which
    /// getExerciseCounts is expected to count a day's workouts.
    /// </summary>
    private static string countKey { get { return DateTime.Now.Month + "/" + DateTime.Now.Day + "/" + DateTime.Now.Year; } }
    private static UserOptionsManager options { get { return UserOptionsManager.sharedManager; } }

    private static WorkoutProcessingState state()
    {
        return component<WorkoutProcessor>("app").processingState;
    }

    /// <summary>
    /// The library's session for a difficulty under the current exercise modes, used to check that
    /// the active session was rebuilt.
    /// </summary>
    private static string sessionAt(int difficulty)
    {
        return WorkoutSessionLibrary.sharedManager.sessionWithDifficultyAndExerciseMode(difficulty, options.exerciseModes).scratchName;
    }

    [Fact]
    public void clientServerApiAgainstTheServer()
    {
        enterMainScene(new { survey_answers = 5, survey_question = "Rested?" });
        ClientServerAPI api = component<ClientServerAPI>("api");
        // The server stores this string as it is, under the account's email and appName.
        Assert.True(call((ok, fail) => api.yogaSetPreferences("{\"language\":\"Spanish\",\"foregroundVolume\":0.25,\"voiceOverEnabled\":false,\"exerciseModes\":[1,0,2,0,0,1]}", ok, fail)));
        Assert.True(call((ok, fail) => api.yogaGetPreferences(ok, fail)));
        // Expected to apply the preferences just fetched to the options manager, as the four
        // asserts below check.
        api.getPrefsFromServer();
        Assert.Equal("Spanish", options.language);
        Assert.Equal(0.25f, options.foregroundVolume);
        Assert.False(options.voiceOverEnabled);
        Assert.Equal(new[] { 1, 0, 2, 0, 0, 1 }, options.exerciseModes);
        // Never set for this account, so the server answers an empty string, which the cache must
        // hand back.
        Assert.True(call((ok, fail) => api.pranayamaGetPreferences(ok, fail)));
        Assert.Equal(string.Empty, api.getPrefsFromCache().Deserialize<string>());

        // An array of events, the second of the next day; the log of today holds the first, its last minute included.
        string tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
        string events = "[{\"name\":\"workoutDidEnd\",\"timestamp\":\"" + today + " 23:59:30\"},{\"name\":\"workoutDidEnd\",\"timestamp\":\"" + tomorrow + " 00:00:00\"}]";
        Assert.True(call((ok, fail) => api.yogaSendEvents(events, "workoutDidEnd", ok, fail)));
        Assert.True(call((ok, fail) => api.yogaGetLog(today, today, ok, fail)));
        // Only the first event falls inside today's range, so today's key counts one.
        Assert.Equal(new Dictionary<string, int> { { countKey, 1 } }, api.getExerciseCounts());

        // The session id that login stored in PlayerPrefs under login_info.
        string session = (string)JsonReader.Deserialize<Dictionary<string, object>>(PlayerPrefs.GetString("login_info"))["session_id"];
        Assert.True(call((ok, fail) => api.getSessInfo(session, ok, fail)));
        // These values come from the organization in accounts.json; the expiry is the one-year
        // date set by Subscribe.
        Assert.Equal("Calm Clinic", api.getInformationFromOrganization("name", string.Empty, false));
        Assert.Equal("http://www.adserver.example/splash/calm-clinic.png", api.getInformationFromOrganization("customizations", "splash", false));
        Assert.StartsWith(DateTime.Now.AddYears(1).ToString("yyyy-MM-dd"), api.getInformationFromOrganization("apps", "sub_expires", false));
        // A numeric feature comes back as the string "5".
        Assert.Equal("5", api.getInformationFromOrganization("apps", "survey_answers", false));
        Assert.Equal("Rested?", api.getFeaturesFromCache("survey_question").Deserialize<string>());

        api.sendCameraSettings("{\"angle\":2}");
        // sendCameraSettings takes no callback, so the test waits for the server's dictionary to
        // fill.
        runUntil(() => server.cameraSettings.ContainsKey(appName));
        Assert.Equal("{\"angle\":2}", server.cameraSettings[appName]);

        api.logout();
        runUntil(() => api.lastRequest == "logout");
        Assert.Equal(1, api.lastRequestSuccess);
        // After logout the server no longer knows the id and answers with its own message, which
        // the API keeps in error.
        Assert.False(call((ok, fail) => api.getSessInfo(session, ok, fail)));
        Assert.Equal("Unknown or ended session.", api.error);
    }

    [Fact]
    public void mainSceneStartsFromTheServerOrTheCache()
    {
        ApplicationController app = enterMainScene(new { survey_answers = 4, survey_question = "Sleepy?" });
        Assert.Contains("BroadcastMessage appIsReady", output.ToString());
        Assert.NotNull(find("warningPopup"));
        Assert.True(call((ok, fail) => component<ClientServerAPI>("api").yogaSetPreferences("{\"language\":\"Spanish\"}", ok, fail)));

        // Reloads the main scene with no new login, relying on the stored session; the Spanish set
        // on the server must reach the active language.
        Host.load(1);
        app = mainSceneReady();
        Assert.Equal("Spanish", app.activeLanguage.languageName);
        Assert.Null(find("warningPopup"));
        app.beginButtonWasSelected();
        // Built from the survey question and the answer count of 4.
        Assert.Equal("Sleepy? (1-4)", component<TextMesh>("surveyPanel").text);

        // Nothing listens on port 1, so every request fails and the scene must start from cached
        // data, survey question included.
        Environment.SetEnvironmentVariable("WWW_REDIRECT", noServer);
        Host.load(1);
        mainSceneReady().beginButtonWasSelected();
        Assert.Equal("Sleepy? (1-4)", component<TextMesh>("surveyPanel").text);
    }

    [Fact]
    public void aWorkoutWithItsSurveys()
    {
        ApplicationController app = enterMainScene(new { survey_answers = 5, survey_question = "Calm?" });
        app.beginButtonWasSelected();
        Assert.NotNull(find("surveyPanel"));
        Assert.Equal(WorkoutProcessingState.idle, state());
        // The first begin only opens the survey before the workout; answering it closes the panel,
        // and only the second begin starts the workout.
        app.surveyBeforeDidFinish(3);
        Assert.Null(find("surveyPanel"));

        app.beginButtonWasSelected();
        Assert.Equal(WorkoutProcessingState.inprocess, state());
        app.pauseButtonWasSelected();
        Assert.Equal(WorkoutProcessingState.paused, state());
        app.resumeButtonWasSelected();
        Assert.Equal(WorkoutProcessingState.inprocess, state());
        tap("app", "skipPrevButtonWasSelected");
        // Skipping back is expected to begin Child's Pose a second time, so its begin message is
        // printed twice.
        Assert.Equal(2, Regex.Matches(output.ToString(), "exerciseDidBegin {\"name\":\"Child's Pose\"").Count);

        // One skip per exercise moves past the last one, ending the workout and opening the survey
        // after it.
        for (int i = 0; i < app.activeSession.exercises.Count; ++i)
        {
            tap("app", "skipNextButtonWasSelected");
        }
        Assert.Equal(WorkoutProcessingState.idle, state());
        Assert.NotNull(find("surveyPanel"));
        app.surveyAfterDidFinish(4);
        Assert.Null(find("surveyPanel"));
        ClientServerAPI api = component<ClientServerAPI>("api");
        // The end of the workout is reported with send_event; waiting for it makes the log query
        // below see the event.
        runUntil(() => api.lastRequest == "send_event");
        Assert.True(call((ok, fail) => api.yogaGetLog(today, today, ok, fail)));
        Assert.Equal(1, api.getExerciseCounts()[countKey]);

        app.beginButtonWasSelected();
        app.stopButtonWasSelected();
        Assert.Equal(WorkoutProcessingState.idle, state());
        Assert.Contains("BroadcastMessage workoutDidStop", output.ToString());
    }

    [Fact]
    public void surveysOffAndAWorkoutRunToItsEnd()
    {
        ApplicationController app = enterMainScene(new { survey_answers = -1 });
        // Two exercises of 0.1 s each replace the session, so at 0.05 s a frame the workout ends
        // after a few frames, well within runUntil's five seconds.
        app.activeSession = new WorkoutSession { exercises = { new WorkoutExercise { duration = 0.1f }, new WorkoutExercise { duration = 0.1f } } };
        app.beginButtonWasSelected();
        Assert.Equal(WorkoutProcessingState.inprocess, state());
        runUntil(() => state() == WorkoutProcessingState.idle);
        Assert.Equal(2, Regex.Matches(output.ToString(), "exerciseDidBegin").Count);
        Assert.Contains("BroadcastMessage workoutDidComplete", output.ToString());
        Assert.Null(find("surveyPanel"));
        // With surveys off no answer is ever given, so the result keeps -1.
        Assert.Equal(-1, app.postWorkoutSurveyResult);
    }

    [Fact]
    public void settingsAreStoredAndRebuildTheSession()
    {
        ApplicationController app = enterMainScene(new { });
        app.languageDidChange("Spanish");
        // An unknown language is expected to change nothing, leaving Spanish active and stored.
        app.languageDidChange("Klingon");
        Assert.Equal("Spanish", app.activeLanguage.languageName);
        Assert.Equal("Spanish", options.language);

        app.foregroundVolumeDidChange(0.3f);
        app.backgroundVolumeDidChange(0.6f);
        app.chimeAtEndOfWorkoutDidChange(false);
        app.chimeBetweenExerciseDidChange(false);
        app.voiceBetweenExerciseDidChange(false);
        app.musicStyleDidChange("Piano");
        // The chime settings are expected to be stored as the ints 0, while the voice-over setting
        // stays a bool.
        Assert.Equal(new object[] { 0.3f, 0.6f, 0, 0, false, "Piano" },
            new object[] { options.foregroundVolume, options.backgroundVolume, options.chimeAtEndOfWorkout, options.chimeBetweenExercise, options.voiceOverEnabled, options.musicStyle });
        Assert.Contains("BroadcastMessage voiceOverDidChange false", output.ToString());
        Assert.Contains("BroadcastMessage musicStyleDidChange {\"packName\":\"Piano\"}", output.ToString());

        app.breathingDifficultyDidChange(2);
        Assert.Equal(sessionAt(2), app.activeSession.scratchName);
        // Changing one exercise's mode is expected to change that exercise only and keep the same
        // session.
        app.poseModeDidChangeForExerciseAtIndex(null, 1, 2);
        Assert.Equal(2, app.activeSession.exercises[1].mode);
        Assert.Equal(sessionAt(2), app.activeSession.scratchName);
        app.workoutLevelDidChange(1);
        app.breathingDifficultyDidChange(0);
        app.delayDidChange(3);
        Assert.Equal(3, options.delay);
        Assert.Equal(sessionAt(0), app.activeSession.scratchName);
    }

    [Fact]
    public void arModeMovesTheInstructor()
    {
        ApplicationController app = enterMainScene(new { survey_answers = -1 });
        // Kept before entering AR, so the same renderer is checked as it is hidden and shown
        // again.
        Renderer body = find("body").renderer;
        app.beginButtonWasSelected();
        tap("app", "enterArButtonWasSelected");
        // The AR scene appears over several frames, so the test waits for its camera before
        // checking that the scenery is gone and the workout paused.
        runUntil(() => find("ARCamera"));
        Assert.Null(find("scenery"));
        Assert.False(body.enabled);
        Assert.Equal(WorkoutProcessingState.paused, state());

        // Tracking is expected to move the instructor under the image target, show the body and
        // halve its height at once.
        component<DefaultTrackableEventHandler>("ImageTarget").OnTrackingFound();
        Assert.Same(find("ImageTarget").transform, find("instructor").transform.parent);
        Assert.True(body.enabled);
        Assert.Equal(0.5f, find("body").transform.localScale.y);
        app.resumeButtonWasSelected();
        Assert.Equal(WorkoutProcessingState.inprocess, state());

        // Losing the target is expected to undo all of it: the instructor goes back under "scene",
        // the body is hidden, its scale returns to 1 and the workout pauses.
        component<DefaultTrackableEventHandler>("ImageTarget").OnTrackingLost();
        Assert.False(body.enabled);
        Assert.Same(find("scene").transform, find("instructor").transform.parent);
        Assert.Equal(1f, find("body").transform.localScale.y);
        Assert.Equal(WorkoutProcessingState.paused, state());

        // Leaving AR is expected to bring the scenery back over frames and show the body again.
        tap("app", "exitArButtonWasSelected");
        runUntil(() => find("scenery"));
        Assert.Null(find("ARCamera"));
        Assert.True(body.enabled);
    }
}
