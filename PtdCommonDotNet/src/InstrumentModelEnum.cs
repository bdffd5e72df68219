namespace PtdCommonDotNet
{
    /// <summary>
    /// The instrument models known to this library.
    /// </summary>
    public enum InstrumentTypeEnum
    {
        Invalid = 0,
        PQC3048
    }

    public static class InstrumentModelEnum
    {
        /// <summary>
        /// Maps a model query's reply to the model; any unknown string gives Invalid.
        /// </summary>
        public static InstrumentTypeEnum ModelStringToInstrumentType(string modelString)
        {
            InstrumentTypeEnum instrumentType = InstrumentTypeEnum.Invalid;

            switch (modelString)
            {
                case "PQC-3048":
                    instrumentType = InstrumentTypeEnum.PQC3048;
                    break;
            }

            return instrumentType;
        }
    }
}
