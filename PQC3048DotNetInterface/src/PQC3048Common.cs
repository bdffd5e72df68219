/*
 * Enumerations shared by the controller and the parser. Their numeric values go over the wire, so
 * changing a number changes the protocol. MessageNumberEnum numbers are turned into outgoing
 * symbol characters and read back from incoming binary messages. InstrumentModeEnum values are
 * sent as raw payload bytes.
 */
namespace PQC3048DotNetInterface
{
    /// <summary>
    /// The capture command sends these values as a raw payload byte: 2 starts a capture and 1
    /// returns to PDM-to-S/PDIF mode.
    /// </summary>
    public enum InstrumentModeEnum
    {
        Invalid = 0,
        PdmToSpdif = 1,
        CapturePdmData = 2
    }

    public enum PQC3048Setting
    {
        INVALID_SETTING = 0,
        CLOCK_FREQUENCY = 1,
        VDD_LEVEL = 2,
        INSTRUMENT_MODE = 3,
        PDM_DECIMATION_RATE = 4
    }

    /// <summary>
    /// These values are not sent as they stand. SetPdmDecimationRate maps rate 32 to the character
    /// '1' and rate 64 to '2'.
    /// </summary>
    public enum PdmDecimationRateEnum
    {
        Invalid = 0,
        PdmDecimationRate32 = 1,
        PdmDecimationRate64 = 2
    }

    /// <summary>
    /// An outgoing command uses the character '0' plus its number as its symbol, e.g. 0x0B gives
    /// ';'. The parser casts an incoming message's raw type byte to this enum.
    /// </summary>
    public enum MessageNumberEnum
    {
        MSG_INVALID = 0x00,
        MSG_CONFIGURE_FOR_FW_UPDATE = 0x01,

        // 0x02 - 0x0F Device info
        MSG_GET_SYSTEM_FW_VERSION = 0x02,
        MSG_SET_CHASSIS_MODEL_NUMBER = 0x03,
        MSG_GET_CHASSIS_MODEL_NUMBER = 0x04,
        MSG_SET_CHASSIS_ESN = 0x05,
        MSG_GET_CHASSIS_ESN = 0x06,
        MSG_SET_MFG_DATE = 0x07,
        MSG_GET_MFG_DATE = 0x08,

        // 0x0B - 0x1F Settings
        MSG_SET_CLOCK_FREQUENCY = 0x0B,
        MSG_GET_CLOCK_FREQUENCY = 0x0C,
        MSG_SET_VDD_LEVEL = 0x17,
        MSG_GET_VDD_LEVEL = 0x18,
        MSG_RESTORE_FACTORY_DEFAULTS = 0x21,
        MSG_SET_INSTRUMENT_MODE = 0x22,
        /// <summary>
        /// CapturePdmData waits for this message. Its first 8 payload bytes carry the captured byte
        /// count and the sample rate.
        /// </summary>
        MSG_EVENT_CAPTURE_DONE = 0x23,
        MSG_GET_CAPTURE_DATA = 0x24,
        MSG_CAPTURE_DATA = 0x25,
        MSG_SAVE_DEFAULTS = 0x26,
        MSG_RESET_DSP = 0x2A,
        MSG_SET_PDM_DECIMATION_RATE = 0x2B,
        MSG_GET_PDM_DECIMATION_RATE = 0x2C
    }
}
