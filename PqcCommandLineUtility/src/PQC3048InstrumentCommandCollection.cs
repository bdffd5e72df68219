/*
 * Keeps a fixed table of the three PQC3048 settings the command line can set, each with an option
 * name and accepted value ranges. The table is built once in the constructor and is only read
 * afterwards. Callers turn an AllSettingsEnum into a PQC3048Setting, look up the entry for that
 * setting, then check a user value with isLegalValue. Each lookup is a linear scan that stops at
 * the first entry whose MessageEnumGet matches. A setting that is not in the table yields null or
 * false.
 */
using System.Collections.Generic;

using PQC3048DotNetInterface;
using PtdCommonDotNet;

namespace PqcCommandLineUtility
{
    class PQC3048InstrumentCommandCollection
    {

        /// <summary>
        /// These are inclusive bounds in hertz for --clock-frequency, and they apply only to values
        /// boxed as int.
        /// </summary>
        const int MIN_CLOCK_FREQ = 500000;
        const int MAX_CLOCK_FREQ = 4000000;

        /// <summary>
        /// Assigned once in the constructor. GetPqc3048InstrumentCommandList returns this same
        /// list, so any change a caller makes to it affects every later lookup.
        /// </summary>
        private List<PQC3048InstrumentCommandInfo> _Pqc3048InstrumentCommandList;

        public PQC3048InstrumentCommandCollection()
        {
            _Pqc3048InstrumentCommandList = BuildPqc3048InstrumentCommandList();
        }


        /// <summary>
        /// Example: --vdd-level accepts floats from 0.0 to 3.3 but has an int range of 0 to 0. So
        /// an int 0 still passes isLegalValue, while an int 1 fails.
        /// </summary>
        private List<PQC3048InstrumentCommandInfo> BuildPqc3048InstrumentCommandList()
        {
            // (legal minInt, legal maxInt) or (legal minFloat, legal maxFloat)  are used to check that a user supplied value has the correct range.
            // In other words. they do no indicatet the actual instrument limits, but they are used to check the legality of a user supplied value.
            //
            return new List<PQC3048InstrumentCommandInfo>
                {
                    new PQC3048InstrumentCommandInfo("--clock-frequency",PQC3048Setting.CLOCK_FREQUENCY, MIN_CLOCK_FREQ, MAX_CLOCK_FREQ, 0.0f, 0.0f),
                    new PQC3048InstrumentCommandInfo("--vdd-level", PQC3048Setting.VDD_LEVEL,    0,0,     0.0f, 3.3f),
                    new PQC3048InstrumentCommandInfo("--pdm-decimation",PQC3048Setting.PDM_DECIMATION_RATE,   0,0,     0.0f, 0.0f),
                };
        }


        public List<PQC3048InstrumentCommandInfo> GetPqc3048InstrumentCommandList()
        {
            return _Pqc3048InstrumentCommandList;
        }


        //  Search the list of legal settings for the corresponding AllSettingsEnum
        // 
        public PQC3048InstrumentCommandInfo FindInstrumentCommandInfo_PQC_3048(AllSettingsEnum whichSetting)
        {
            // Stays null when nothing matches. A setting outside the three cases below becomes
            // INVALID_SETTING, which no entry in the table carries.
            PQC3048InstrumentCommandInfo ici = null;

            PQC3048Setting instrumentSetting = PQC3048Setting.INVALID_SETTING;

            switch (whichSetting)
            {
                case AllSettingsEnum.CLOCK_FREQUENCY:
                    instrumentSetting = PQC3048Setting.CLOCK_FREQUENCY;
                    break;

                case AllSettingsEnum.VDD_LEVEL:
                    instrumentSetting = PQC3048Setting.VDD_LEVEL;
                    break;

                case AllSettingsEnum.PDM_DECIMATION_RATE:
                    instrumentSetting = PQC3048Setting.PDM_DECIMATION_RATE;
                    break;

            }

            foreach (PQC3048InstrumentCommandInfo curElement in _Pqc3048InstrumentCommandList)
            {
                if (curElement.MessageEnumGet == instrumentSetting)
                {
                    ici = curElement;
                    break;
                }
            }

            return ici;
        }

        /// <summary>
        /// Inverse of ConvertAllSettingToPQC3048Setting for the three settings in the table; any
        /// other value maps to INVALID_SETTING.
        /// </summary>
        public AllSettingsEnum convertPqc3048SettingToAllSetting(PQC3048Setting instrumentSetting)
        {
            AllSettingsEnum whichSetting = AllSettingsEnum.INVALID_SETTING;

            switch (instrumentSetting)
            {
                case PQC3048Setting.CLOCK_FREQUENCY:
                    whichSetting = AllSettingsEnum.CLOCK_FREQUENCY;
                    break;

                case PQC3048Setting.VDD_LEVEL:
                    whichSetting = AllSettingsEnum.VDD_LEVEL;
                    break;

                case PQC3048Setting.PDM_DECIMATION_RATE:
                    whichSetting = AllSettingsEnum.PDM_DECIMATION_RATE;
                    break;

            }

            return whichSetting;
        }



        public PQC3048Setting ConvertAllSettingToPQC3048Setting(AllSettingsEnum whichSetting)
        {
            PQC3048Setting instrumentSetting = PQC3048Setting.INVALID_SETTING;

            switch(whichSetting)
            {
                case AllSettingsEnum.CLOCK_FREQUENCY:
                    instrumentSetting = PQC3048Setting.CLOCK_FREQUENCY;
                    break;

                case AllSettingsEnum.VDD_LEVEL:
                    instrumentSetting = PQC3048Setting.VDD_LEVEL;
                    break;

                case AllSettingsEnum.PDM_DECIMATION_RATE:
                    instrumentSetting = PQC3048Setting.PDM_DECIMATION_RATE;
                    break;
            }

            return instrumentSetting;
        }


        /// <summary>
        /// Precondition: whichSetting must have an entry in the table, as isSettingValid reports,
        /// because the range test reads from that entry. The boxed type of testValue picks the
        /// range, and both comparisons are inclusive. Example: CLOCK_FREQUENCY with int 1000000
        /// lies within 500000 to 4000000 and passes, but float 1000000f is compared with 0 to 0 and
        /// fails.
        /// </summary>
        public bool isLegalValue(PQC3048Setting whichSetting, object testValue)
        {
            bool retval = false;

            PQC3048InstrumentCommandInfo targetSetting = null;

            // Search all the instrument settings until we find the requested one.  This loop should always succeed because the setting is already known to be valid.
            foreach (PQC3048InstrumentCommandInfo curElement in _Pqc3048InstrumentCommandList)
            {
                if (curElement.MessageEnumGet == whichSetting)
                {
                    targetSetting = curElement;
                    break;
                }
            }

            // A boxed double such as 3.3 is neither float nor int, so it falls through and returns
            // false, as does any other type.
            if (testValue is float)
            {
                float testValueFloat = (float)testValue;
                if((testValueFloat >= targetSetting.MinFloat) && (testValueFloat <= targetSetting.MaxFloat))
                {
                    retval = true;
                }
            }
            else if (testValue is int)
            {
                int testValueInt = (int)testValue;
                if((testValueInt >= targetSetting.MinInt) && (testValueInt <= targetSetting.MaxInt))
                {
                    retval = true;
                }
            }

            return retval;
        }


        /// <summary>
        /// Call this before isLegalValue to confirm the setting has an entry in the table.
        /// </summary>
        public bool isSettingValid(PQC3048Setting instrumentSetting)
        {
            bool retval = false;

            foreach (PQC3048InstrumentCommandInfo curElement in _Pqc3048InstrumentCommandList)
            {
                if (curElement.MessageEnumGet == instrumentSetting)
                {
                    retval = true;
                    break;
                }
            }

            return retval;
        }



    /// <summary>
    /// Returns the first entry for whichSetting, or null when none exists. instInfo must be
    /// non-null because its ModelString is read before the search.
    /// </summary>
    public PQC3048InstrumentCommandInfo GetInstrumentCommandInfoForSetting(PQC3048Setting whichSetting, PtdInstrumentInfo instInfo)
        {
            PQC3048InstrumentCommandInfo returnValue = null;        // On error, returnValue will be null

            InstrumentModelEnum.ModelStringToInstrumentType(instInfo.ModelString); 
            foreach (PQC3048InstrumentCommandInfo curElement in _Pqc3048InstrumentCommandList)
            {
                if (curElement.MessageEnumGet == whichSetting)
                // find the instrument command that corresponds to whichSetting.
                {
                    returnValue = curElement;
                    break;
                }
            }
            return returnValue;
        }
    }
}
