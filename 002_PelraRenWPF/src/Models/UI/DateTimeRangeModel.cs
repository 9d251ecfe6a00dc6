/*
 * Turns a DateTimeRangeData into values a selection UI can bind to: the range endpoints, option
 * lists for time-of-day and date periods with localized labels, and the options whose values match
 * the stored periods. The model keeps no reference to the source data, so changes made here are
 * not written back to it.
 */
using PelraRen.WPF.Commons;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Services;

namespace PelraRen.WPF.Models.UI
{
    public class DateTimeRangeModel
    {
        public DateTime? From { get; set; } = null;
        public DateTime? To { get; set; } = null;

        public List<SelectOptionModel> TimePeriodOptionList { get; set; }
        public SelectOptionModel TimePeriodSelect { get; set; } = null!;

        public List<SelectOptionModel> DatePeriodOptionList { get; set; }
        public SelectOptionModel DatePeriodSelect { get; set; } = null!;

        public DateTimeRangeModel(DateTimeRangeData dateTimeRangeData)
        {
            From = dateTimeRangeData.From;
            To = dateTimeRangeData.To;

            // Labels are looked up once, while the model is built, and are stored as plain
            // strings.
            TimePeriodOptionList = [
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_AllDay"], Value = TimePeriod.Type.FullDay },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_AM"], Value = TimePeriod.Type.AM },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_PM"], Value = TimePeriod.Type.PM },
            ];

            DatePeriodOptionList = [
                new SelectOptionModel { Label = LanguageManager.Instance[""], Value = DatePeriod.Type.None },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_ALL"], Value = DatePeriod.Type.All },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_SevenDay"], Value = DatePeriod.Type.SevenDays },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_ThirtyDay"], Value = DatePeriod.Type.ThirtyDays },
            ];

            // If no option carries the stored value, FirstOrDefault returns null and that
            // selection is null.
            TimePeriodSelect = TimePeriodOptionList.FirstOrDefault(Option => Option.Value == dateTimeRangeData.TimePeriod)!;
            DatePeriodSelect = DatePeriodOptionList.FirstOrDefault(Option => Option.Value == dateTimeRangeData.DatePeriod)!;
        }
    }
}
