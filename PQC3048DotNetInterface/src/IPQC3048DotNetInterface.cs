/*
 * Declares the operations a PQC-3048 controller offers: reading instrument info, setting clock
 * frequency, Vdd and PDM decimation, running reset and defaults commands, querying one setting as
 * text and capturing PDM data.
 */
using System.IO.Ports;
using PtdCommonDotNet;

namespace PQC3048DotNetInterface
{
    public interface IPQC3048DotNetInterface
    {
        // Get methods
        PtdInstrumentInfo getInstrumentInfo();

        // Set methods
        void SetClockFrequency(int newClockFrequency);
        void SetVddLevel(float newVddLevel);
        void SetPdmDecimationRate(PdmDecimationRateEnum newDecimationRate);

        // Execution methods
        void ResetDsp();
        void RestoreFactoryDefaults();
        void SaveCurrentSettingsAsPowerOnDefaults();

        string QueryInstrument(PQC3048Setting whichSetting);

        PdmDataCollection CapturePdmData(PdmCaptureType captureType);
    }
}
