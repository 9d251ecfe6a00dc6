/*
 * Summarises a list of PfmData into read-only figures: count, latest measurement time, and the
 * averages and maxima of PEF and FEV1. An empty list gives zeros and a null time.
 */
namespace PelraRen.WPF.Models.Shared
{
    public class MeasurementsData
    {
        public int Total { get; }
        public DateTime? LastDateTime { get; }
        public double AveragePef { get; }
        public double AverageFev1 { get; }
        public int MaximumPef { get; }
        public double MaximumFev1 { get; }

        public MeasurementsData() { }

        public MeasurementsData(List<PfmData> pfmList)
        {
            if (pfmList == null)
            {
                throw new ArgumentNullException(nameof(pfmList));
            }

            Total = pfmList.Count;
            LastDateTime = pfmList.Any() ? pfmList.Max(p => p.MeasureDateTime) : null;
            // Averaging in decimal avoids binary rounding surprises. PEF values 300 and 301
            // average 300.5, which rounds away from zero to 301. FEV1 keeps two decimals, so 2.34
            // and 2.35 give 2.35.
            AveragePef = (pfmList.Count > 0) ? (double)Math.Round(pfmList.Average(p => (decimal)p.Pef), 0, MidpointRounding.AwayFromZero) : 0;
            AverageFev1 = (pfmList.Count > 0) ? (double)Math.Round(pfmList.Average(p => (decimal)p.Fev1), 2, MidpointRounding.AwayFromZero) : 0;
            MaximumPef = (pfmList.Count > 0) ? pfmList.Max(p => p.Pef) : 0;
            MaximumFev1 = (pfmList.Count > 0) ? pfmList.Max(p => p.Fev1) : 0;
        }
    }
}
