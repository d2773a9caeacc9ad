/// <summary>
/// Creates the workouts that ApplicationController runs.
/// </summary>
public class WorkoutManager
{
    public static readonly WorkoutManager sharedManager = new WorkoutManager();

    public Workout createWorkout(WorkoutSession session, WorkoutOptions options)
    {
        return new Workout { session = session, options = options };
    }
}
