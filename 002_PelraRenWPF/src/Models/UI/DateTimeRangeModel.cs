using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Services;

namespace PelraRen.WPF.Models.UI
{
    /// <summary>
    /// UI form of DateTimeRangeData, with localised choices for time of day and date span.
    /// </summary>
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

            TimePeriodOptionList = [
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_AllDay"], Value = 0 },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_AM"], Value = 1 },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_PM"], Value = 2 },
            ];

            // The -1 option with an empty label stands for a range picked by From and To rather
            // than a preset span.
            DatePeriodOptionList = [
                new SelectOptionModel { Label = LanguageManager.Instance[""], Value = -1 },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_ALL"], Value = 0 },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_SevenDay"], Value = 7 },
                new SelectOptionModel { Label = LanguageManager.Instance["OverviewController_ThirtyDay"], Value = 30 },
            ];

            // If the stored value is not among the options, the selection is null despite the
            // null-forgiving operator.
            TimePeriodSelect = TimePeriodOptionList.FirstOrDefault(Option => Option.Value == dateTimeRangeData.TimePeriod)!;
            DatePeriodSelect = DatePeriodOptionList.FirstOrDefault(Option => Option.Value == dateTimeRangeData.DatePeriod)!;
        }
    }
}
