using UnityEngine;

/// <summary>
/// The survey panel: shows the question and the range of answers, and hides once the answer is in or the workout
/// stops.
/// </summary>
public class surveyPanelResponder : MonoBehaviour
{
    public void setUpSurvey(int answers, string question)
    {
        GetComponent<TextMesh>().text = question + " (1-" + answers + ")";
    }

    public void workoutStopped()
    {
        gameObject.SetActive(false);
    }

    void preWorkoutSurveyComplete(int result)
    {
        workoutStopped();
    }

    void postWorkoutSurveyComplete(int result)
    {
        workoutStopped();
    }
}
