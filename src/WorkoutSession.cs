using System.Collections.Generic;

/// <summary>
/// A sequence of exercises; scratchName tells how it was built.
/// </summary>
public class WorkoutSession
{
    public string scratchName;
    public List<WorkoutExercise> exercises = new List<WorkoutExercise>();
}
