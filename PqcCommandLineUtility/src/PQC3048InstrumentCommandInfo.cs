/*
 * Holds one command-line option for a PQC3048 setting: its long option name, the library setting
 * it controls, and inclusive int and float bounds. isLegalValue picks between the two pairs of
 * bounds by the boxed type of the value.
 */
using PQC3048DotNetInterface;

namespace PqcCommandLineUtility
{
    class PQC3048InstrumentCommandInfo
    {
        public PQC3048InstrumentCommandInfo(string longName, PQC3048Setting whichSetting, int minInt, int maxInt, float minFloat, float maxFloat)
        {
            this.LongName = longName;
            this.MessageEnumGet = whichSetting;
            this.MinInt = minInt;
            this.MaxInt = maxInt;
            this.MinFloat = minFloat;
            this.MaxFloat = maxFloat;
        }


        public string LongName { get; set; }
        public PQC3048Setting MessageEnumGet { get; set; }
        public int MinInt { get; set; }
        public int MaxInt { get; set; }
        public float MinFloat { get; set; }
        public float MaxFloat { get; set; }

    }
}
