using HHTools.Utils;

namespace HHTools.InputDevices
{
    /// <summary>
    /// Uninitialised is 0, so a fresh field starts there rather than at Closed.
    /// </summary>
    public enum EMidiPortStatus
    {
        Uninitialised,
        Closed,
        Opened,
        Error
    }

    /// <remarks>
    /// Captions for constants
    /// </remarks>
    public enum EMidiDeviceTechnology
    {
        /// <summary>
        /// Unknown takes 0, so MidiPort through Mapper get 1 to 5, the values of the MOD_ constants
        /// they name.
        /// </summary>
        Unknown,
        MidiPort, //MOD_MIDIPORT
        Synth, //MOD_SYNTH
        SqSynth, //MOD_SQSYNTH
        FmSynth, //MOD_FMSYNTH
        Mapper, //MOD_MAPPER
    }
}
