/// <summary>
/// The user's options that a workout runs with.
/// </summary>
public class WorkoutOptions
{
    public int primaryVisualCue;
    public int audioTheme;
}
