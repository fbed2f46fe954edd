/*
 * Receives a new float value from an input control.
 */
namespace HHTools.InputDevices
{
    public interface IControlledValueUpdater
    {
        void UpdateValue(float value);
    }
}
