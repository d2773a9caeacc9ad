/// <summary>
/// The sequence of poses, each with its hold time at each breathing difficulty level, and the sessions built from it.
/// </summary>
public class WorkoutSessionLibrary
{
    public static readonly WorkoutSessionLibrary sharedManager = new WorkoutSessionLibrary();

    private static readonly string[] poseNames = { "Child's Pose", "Standing Forward Bend", "Legs Up the Wall", "Reclined Bound Angle", "Supine Twist", "Corpse Pose" };
    // Hold time in seconds of each pose at breathing difficulty 0, 1 and 2.
    private static readonly int[][] holdSeconds = { new[] { 60, 90, 120 }, new[] { 45, 60, 90 }, new[] { 120, 180, 240 }, new[] { 90, 120, 180 }, new[] { 60, 90, 120 }, new[] { 180, 240, 300 } };

    public int poseCount { get { return poseNames.Length; } }

    /// <summary>
    /// One exercise a pose, its mode from modes and its hold time from the difficulty.
    /// </summary>
    public WorkoutSession sessionWithDifficultyAndExerciseMode(int difficulty, int[] modes)
    {
        WorkoutSession session = new WorkoutSession { scratchName = "difficulty " + difficulty + ", modes " + string.Join(",", modes) };
        for (int i = 0; i < poseNames.Length; ++i)
        {
            session.exercises.Add(new WorkoutExercise { name = poseNames[i], mode = modes[i], duration = holdSeconds[i][difficulty] });
        }
        return session;
    }

    public WorkoutSession getLastPerformedSession()
    {
        return sessionWithDifficultyAndExerciseMode(UserOptionsManager.sharedManager.breathingDifficulty, UserOptionsManager.sharedManager.exerciseModes);
    }
}
