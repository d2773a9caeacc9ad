/// <summary>
/// A session and the options it runs with.
/// </summary>
public class Workout
{
    public WorkoutSession session;
    public WorkoutOptions options;
}
