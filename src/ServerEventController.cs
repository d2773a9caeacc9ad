using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using JsonFx.Json;

/// <summary>
/// Joins the main scene to the health API: loads the preferences and features when the app starts, applies them,
/// and sends the server an event when a workout ends.
/// </summary>
public class ServerEventController : MonoBehaviour
{
    public ClientServerAPI clientServerAPI;
    public ApplicationController applicationController;

    public void getPreferencesFromServer()
    {
        clientServerAPI.yogaGetPreferences(preferencesDidLoad, preferencesDidFail);
    }

    void preferencesDidLoad()
    {
        clientServerAPI.getPrefsFromServer();
        clientServerAPI.getYogaFeaturesFromServer();
        finishStartingApplication();
    }

    // No server or no session: the app starts from what the last login left on the device.
    void preferencesDidFail()
    {
        clientServerAPI.loadFromCache();
        finishStartingApplication();
    }

    void finishStartingApplication()
    {
        applicationController.initApplicationSettings();
        applicationController.StartCoroutine(applicationController.finishStartingApplication());
    }

    /// <summary>
    /// Stores each preference into the UserOptionsManager option of its name; no preferences yet change nothing.
    /// </summary>
    public void applyThisPref(JsonReader prefs)
    {
        Dictionary<string, object> options = prefs.Deserialize<Dictionary<string, object>>();
        if (options == null)
        {
            return;
        }
        foreach (KeyValuePair<string, object> option in options)
        {
            PropertyInfo property = typeof(UserOptionsManager).GetProperty(option.Key);
            if (property != null)
            {
                object value = option.Value is object[]
                    ? System.Array.ConvertAll((object[])option.Value, System.Convert.ToInt32)
                    : System.Convert.ChangeType(option.Value, property.PropertyType);
                property.SetValue(UserOptionsManager.sharedManager, value);
            }
        }
    }

    /// <summary>
    /// Hands the subscription's survey features to ApplicationController.
    /// </summary>
    public void applyThisFeature(JsonReader features)
    {
        Dictionary<string, object> featureList = features.Deserialize<Dictionary<string, object>>();
        if (featureList.ContainsKey("survey_answers"))
        {
            applicationController.gameObject.SendMessage("loadSurveyAnswers", System.Convert.ToInt32(featureList["survey_answers"]), SendMessageOptions.DontRequireReceiver);
        }
        if (featureList.ContainsKey("survey_question"))
        {
            applicationController.gameObject.SendMessage("loadSurveyQuestion", featureList["survey_question"], SendMessageOptions.DontRequireReceiver);
        }
    }

    void workoutDidEnd(Workout workout)
    {
        string event_ = "{\"name\":\"workoutDidEnd\",\"timestamp\":\"" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\"}";
        clientServerAPI.yogaSendEvents(event_, "workoutDidEnd", delegate { }, delegate { });
    }
}
