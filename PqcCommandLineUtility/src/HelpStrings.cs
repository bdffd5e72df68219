/*
 * Holds the fixed help texts for the command-line options. The bracketed ranges are only display
 * text; the checks at run time use the bounds in PQC3048InstrumentCommandCollection.
 */
using System.Collections.Generic;
using System.Linq;

namespace PqcCommandLineUtility
{
    class HelpStrings
    {
        /// <summary>
        /// Keep these numbers in step by hand with the table bounds: 500000 and 4000000 for the
        /// clock, and 0 to 3.3 for Vdd.
        /// </summary>
        public const string ClockFreqHelpString = "Clock frequency [500000 - 4000000](Hz)";
        public const string VddLevelHelpString = "Vdd level [0 - 3.3](V)";
        public const string SaveFileHelpString = "Save settings into [filename]";
        public const string LoadFileHelpString = "Load settings from [filename]";
        public const string IdentifyHelpString = "Identifies connected instruments";
        public const string ListHelpString = "List current instrument settings";
        public const string RestoreHelpString = "Restore factory default settings";
        public const string SaveDefaultsHelpString = "Save current settings as power on defaults";

        public const string CapturePdmToTextHelpString = "save PDM data into [filename] as text file";
        public const string CapturePdmToWavHelpString = "save PDM data into [filename] as .wav file";
        public const string ResetDspHelpString = "Reset dsp subsystem";

        public const string PdmDecimationRateHelpString = "Pdm decimation rate [32|64]";
    }
}
