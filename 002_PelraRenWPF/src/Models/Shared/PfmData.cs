/*
 * Flattens a database Pfm record into a display model with no null values, and provides a helper
 * that converts whole collections.
 */
using PelraRen.WPF.DataAccess.DbModel;

namespace PelraRen.WPF.Models.Shared
{
    public class PfmData
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public int Pef { get; set; }
        public double Fev1 { get; set; }
        public DateTime MeasureDateTime { get; set; }
        public string MeasureDateString => MeasureDateTime.ToShortDateString();
        public string MeasureTimeString => MeasureDateTime.ToShortTimeString();
        public string Note { get; set; }

        public PfmData() { }

        public PfmData(Pfm pfm)
        {
            // A record without a measurement time cannot be represented, because MeasureDateTime
            // here is a non-nullable DateTime.
            if (pfm.MeasureDateTime == null)
            {
                throw new ArgumentException("PFM.MeasureDateTime cannot be null.", nameof(pfm));
            }

            Id = pfm.Id;
            AccountId = pfm.AccountID;
            // A missing PEF, FEV1 or note becomes 0, 0 or an empty string.
            Pef = pfm.PefValue ?? 0;
            Fev1 = pfm.Fev1Value ?? 0;
            MeasureDateTime = pfm.MeasureDateTime!.Value;
            Note = pfm.Note ?? string.Empty;
        }

        public static List<PfmData> FromPFMList(IEnumerable<Pfm> pfmList)
        {
            // Records without a measurement time are filtered out first, so the constructor's
            // exception never fires on this path.
            return pfmList.Where(pfm => pfm.MeasureDateTime != null).Select(pfm => new PfmData(pfm)).ToList();
        }
    }
}
