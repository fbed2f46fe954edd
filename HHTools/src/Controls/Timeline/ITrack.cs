namespace HHTools.Controls.Timeline
{
    public enum EAction
    {
        Action_Move = 0,
        Action_StretchDuration = 1,     // Must conserve startTime
        Action_StretchStartTime = 2     // Must conserve duration
    }

    /// <summary>
    /// Getters return float while setters take double, so a value set and read back can lose
    /// precision.
    /// </summary>
    public interface ITrack
    {
        float GetDuration();
        float GetStartTime();

        void SetDuration(double duration);
        void SetStartTime(double startTime);

        bool IsTrack(); // used by HandlesContext to discriminate tracks from normal BaseObjects.
    }
}
