/*
 * Defines the value types used for instrument settings and AllSettingsEnum, a device-neutral key
 * for every setting the utility can name. PQC3048InstrumentCommandCollection translates three of
 * its members (CLOCK_FREQUENCY, VDD_LEVEL, PDM_DECIMATION_RATE) to and from the instrument
 * library's PQC3048Setting, and maps every other member to INVALID_SETTING.
 */
namespace PqcCommandLineUtility
{
    public enum ClockStateEnum
    {
        /// <summary>
        /// Each enum here reserves zero for Invalid, so default(ClockStateEnum) or an unassigned
        /// field reads as Invalid. Real states count from 1, so In = 1 and Low = 4.
        /// </summary>
        Invalid = 0,
        In, Out, High, Low
    }

    public enum OnOffEnum
    {
        Invalid = 0,
        On, Off
    }

    /// <summary>
    /// Has the same members as OnOffEnum but is a separate type, so a data state cannot be passed
    /// where a Vdd or PSR state is expected without a cast.
    /// </summary>
    public enum DataStateEnum
    {
        Invalid = 0,
        On, Off
    }

    public enum DataInputCouplingTypeEnum
    {
        Invalid = 0,
        AC,DC
    }

    public enum DataInputCapacitanceEnum
    {
        Invalid = 0,
        InputCap5pF, InputCap50pF,InputCap100pF,InputCap200pF,InputCap400pF
    }

    public enum  VddStateEnum
    {
        Invalid = 0,
        On, Off
    }

    public enum PsrStateEnum
    {
        Invalid = 0,
        On, Off
    }

    public enum PsrWaveformEnum
    {
        Invalid = 0,
        Sine, Square
    }

    public enum StereoMonoEnum
    {
        Invalid = 0,
        Stereo, Mono
    }

    public enum DataSourceEnum
    {
        Invalid = 0,
        USB, SPDIF
    }

    public enum InOutDirectionEnum
    {
        Invalid = 0,
        In, Out
    }

    public enum InstrumentModeEnum
    {
        Invalid = 0,
        PdmToSpdif,
        CapturePdmData,
    }

    public enum DataJustificationEnum
    {
        Invalid = 0,
        Left, Right
    }

    public enum BluetoothTerminalMode
    {
        Invalid = 0,
        OFF, ASCII, UPDATE
    }

    /// <summary>
    /// With no access modifier this enum is internal to the assembly. INVALID_SETTING takes the
    /// implicit value 0, matching the Invalid = 0 convention above.
    /// </summary>
    enum AllSettingsEnum
    {
        INVALID_SETTING,

        CLOCK_STATE,                        // Clock output fixed to true or false.
        CLOCK_FREQUENCY,
        CLOCK_LEVEL,

        DATA_STATE,
        DATA_COUPLING_TYPE,
        DATA_CAPACITANCE,

        VDD_STATE,
        VDD_LEVEL,

        PSR_STATE,
        PSR_WAVEFORM,
        PSR_FREQUENCY,
        PSR_LEVEL,

        PDM_DECIMATION_RATE,

        SETTING_MASTER_DIRECTION,
        SETTING_MASTER_STATE,
        SETTING_MASTER_FS_MULT,
        SETTING_MASTER_FREQUENCY, 

        SETTING_FRAMEBIT_CONNECTOR_DIRECTION,
        SETTING_FRAMEBIT_FS_FREQ,
        SETTING_FRAMEBIT_FRAME_LENGTH,
        SETTING_FRAMEBIT_WORD_LENGTH,

        SETTING_DATA_DIRECTION,
        SETTING_DATA_OFFSET,
        SETTING_DATA_REAR_PANEL_DATA_SOURCE,
        SETTING_DATA_DIRECT_MODE,

        SETTING_BLUETOOTH_TERMINAL_MODE,
        SETTING_BLUETOOTH_FILE,
        SETTING_BLUETOOTH_NAME,
        SETTING_BLUETOOTH_ADDRESS,

        SETTING_IO_LEVEL,
    }
}
