/*
 * Plain carrier for a date-time range with time-period and date-period selectors. Clone copies all
 * four values into a new instance, so edits to the copy leave the original unchanged.
 */
namespace PelraRen.WPF.Models.Shared
{
    public class DateTimeRangeData
    {
        public DateTime? From { get; set; } = null;
        public DateTime? To { get; set; } = null;
        public int TimePeriod { get; set; }
        public int DatePeriod { get; set; }

        public DateTimeRangeData Clone()
        {
            return new DateTimeRangeData
            {
                From = this.From,
                To = this.To,
                TimePeriod = this.TimePeriod,
                DatePeriod = this.DatePeriod
            };
        }
    }
}
