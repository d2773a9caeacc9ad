/// <summary>
/// The states of a WorkoutProcessor: not running, running or paused.
/// </summary>
public enum WorkoutProcessingState
{
    idle,
    inprocess,
    paused
}
