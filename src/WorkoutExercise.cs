/// <summary>
/// One pose of a session: its name, its mode and how long it is held, in seconds.
/// </summary>
public class WorkoutExercise
{
    public string name;
    public int mode;
    public float duration;
}
