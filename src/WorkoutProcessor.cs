using UnityEngine;

/// <summary>
/// Runs a workout: counts the frame time through each exercise's duration and moves on to the next. The start of
/// each exercise is broadcast to notificationTarget; the end of the last is sent to this object, where
/// ApplicationController receives it.
/// </summary>
public class WorkoutProcessor : MonoBehaviour
{
    public GameObject notificationTarget;

    private WorkoutProcessingState processingState_ = WorkoutProcessingState.idle;
    public WorkoutProcessingState processingState { get { return processingState_; } }

    private Workout workout_;
    private int exerciseIndex_;
    private float exerciseTime_;

    public void begin(Workout workout, int startIndex)
    {
        workout_ = workout;
        processingState_ = WorkoutProcessingState.inprocess;
        beginExercise(startIndex);
    }

    public void pause()
    {
        processingState_ = WorkoutProcessingState.paused;
    }

    public void resume()
    {
        processingState_ = WorkoutProcessingState.inprocess;
    }

    /// <summary>
    /// Stops the workout without telling that it ended.
    /// </summary>
    public void end()
    {
        processingState_ = WorkoutProcessingState.idle;
    }

    public void skipPrevExercise()
    {
        if (processingState_ != WorkoutProcessingState.idle)
        {
            beginExercise(exerciseIndex_ > 0 ? exerciseIndex_ - 1 : 0);
        }
    }

    public void skipNextExercise()
    {
        if (processingState_ != WorkoutProcessingState.idle)
        {
            beginExercise(exerciseIndex_ + 1);
        }
    }

    void Update()
    {
        if (processingState_ == WorkoutProcessingState.inprocess)
        {
            exerciseTime_ += Time.deltaTime;
            if (exerciseTime_ >= workout_.session.exercises[exerciseIndex_].duration)
            {
                beginExercise(exerciseIndex_ + 1);
            }
        }
    }

    private void beginExercise(int index)
    {
        if (index >= workout_.session.exercises.Count)
        {
            processingState_ = WorkoutProcessingState.idle;
            gameObject.SendMessage("workoutDidComplete", workout_, SendMessageOptions.DontRequireReceiver);
            gameObject.SendMessage("workoutDidEnd", workout_, SendMessageOptions.DontRequireReceiver);
            return;
        }
        exerciseIndex_ = index;
        exerciseTime_ = 0;
        notificationTarget.BroadcastMessage("exerciseDidBegin", workout_.session.exercises[index], SendMessageOptions.DontRequireReceiver);
    }
}
