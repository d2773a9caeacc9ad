/*
 * Exposes each user option as a property that reads or writes PlayerPrefs on every access and
 * keeps no copy in the object. sharedManager is therefore only a handle, and a change lasts as
 * long as PlayerPrefs keeps it. ServerEventController.applyThisPref looks these properties up by
 * the names of the server's preferences, so each property name doubles as a preference key. A
 * getter gives its default while its key has never been set.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// The user's options, kept in PlayerPrefs under their own names so that they last between launches.
/// </summary>
public class UserOptionsManager
{
    public static readonly UserOptionsManager sharedManager = new UserOptionsManager();

    public string language { get { return PlayerPrefs.GetString("language", "English"); } set { PlayerPrefs.SetString("language", value); } }
    public string musicStyle { get { return PlayerPrefs.GetString("musicStyle", "Ambient"); } set { PlayerPrefs.SetString("musicStyle", value); } }
    public float foregroundVolume { get { return PlayerPrefs.GetFloat("foregroundVolume", 1); } set { PlayerPrefs.SetFloat("foregroundVolume", value); } }
    public float backgroundVolume { get { return PlayerPrefs.GetFloat("backgroundVolume", 1); } set { PlayerPrefs.SetFloat("backgroundVolume", value); } }
    /// <summary>
    /// Whole numbers, 1 by default, unlike voiceOverEnabled below, which reads the same kind of
    /// stored number as a bool.
    /// </summary>
    public int chimeAtEndOfWorkout { get { return PlayerPrefs.GetInt("chimeAtEndOfWorkout", 1); } set { PlayerPrefs.SetInt("chimeAtEndOfWorkout", value); } }
    public int chimeBetweenExercise { get { return PlayerPrefs.GetInt("chimeBetweenExercise", 1); } set { PlayerPrefs.SetInt("chimeBetweenExercise", value); } }
    /// <summary>
    /// Stored as 1 or 0; any other stored number reads as false.
    /// </summary>
    public bool voiceOverEnabled { get { return PlayerPrefs.GetInt("voiceOverEnabled", 1) == 1; } set { PlayerPrefs.SetInt("voiceOverEnabled", value ? 1 : 0); } }

    /// <summary>
    /// The mode of each pose of the library, 0 for each until one is chosen.
    /// </summary>
    public int[] exerciseModes
    {
        get
        {
            string modes = PlayerPrefs.GetString("exerciseModes", string.Empty);
            // With nothing stored this gives poseCount zeros, six for the current library. A
            // stored "0,2,1" gives {0,2,1}, and sessionWithDifficultyAndExerciseMode needs at
            // least one entry for each pose.
            return modes == string.Empty ? new int[WorkoutSessionLibrary.sharedManager.poseCount] : modes.Split(',').Select(int.Parse).ToArray();
        }
        // An empty array stores an empty string, which reads back as all zeros. applyThisPref
        // turns a JSON array into int[] before it reaches this setter.
        set { PlayerPrefs.SetString("exerciseModes", string.Join(",", value)); }
    }

    /// <summary>
    /// Used as the index into each pose's three hold times, so only 0 to 2 build a session.
    /// </summary>
    public int breathingDifficulty { get { return PlayerPrefs.GetInt("breathingDifficulty", 0); } set { PlayerPrefs.SetInt("breathingDifficulty", value); } }
    public int workoutLevel { get { return PlayerPrefs.GetInt("workoutLevel", 0); } set { PlayerPrefs.SetInt("workoutLevel", value); } }
    public int workoutPattern_course { get { return PlayerPrefs.GetInt("workoutPattern_course", 0); } set { PlayerPrefs.SetInt("workoutPattern_course", value); } }
    public int workoutTiming_course { get { return PlayerPrefs.GetInt("workoutTiming_course", 0); } set { PlayerPrefs.SetInt("workoutTiming_course", value); } }
    public int workoutDuration_course { get { return PlayerPrefs.GetInt("workoutDuration_course", 0); } set { PlayerPrefs.SetInt("workoutDuration_course", value); } }
    public float anatomicalOpacity { get { return PlayerPrefs.GetFloat("anatomicalOpacity", 1); } set { PlayerPrefs.SetFloat("anatomicalOpacity", value); } }
    public int delay { get { return PlayerPrefs.GetInt("delay", 0); } set { PlayerPrefs.SetInt("delay", value); } }
    public int primaryVisualCue { get { return PlayerPrefs.GetInt("primaryVisualCue", 0); } set { PlayerPrefs.SetInt("primaryVisualCue", value); } }
    public int audioTheme { get { return PlayerPrefs.GetInt("audioTheme", 0); } set { PlayerPrefs.SetInt("audioTheme", value); } }
}
