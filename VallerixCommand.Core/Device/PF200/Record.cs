namespace VallerixCommand.Core.Device.PF200
{
    /// <summary>
    /// One reading from the meter's memory.
    /// </summary>
    public class Record
    {
        public Record(DateTime dateTime, int pef, double fev1)
        {
            DateTime = dateTime;
            PEF = pef;
            FEV1 = fev1;
        }

        /// <summary>
        /// To the minute; the meter keeps no seconds for a reading.
        /// </summary>
        public DateTime DateTime { get; }

        /// <summary>
        /// L/min.
        /// </summary>
        public int PEF { get; }

        /// <summary>
        /// Litres.
        /// </summary>
        public double FEV1 { get; }
    }
}
