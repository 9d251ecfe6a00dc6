/*
 * Copies the user, date-range and measurement data given to the constructor into flat observable
 * properties for binding. Later edits to the date bounds or the period selections go the other
 * way: each one is written back onto the base's DateTimeRange object, and then a matching event is
 * raised. The base constructor stores the data objects first, and then InitPage reads them through
 * CurrentUser, DateTimeRange and Measurements. The _isInitialized flag keeps the change handlers
 * inactive while that first fill runs.
 */
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Models.UI;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace PelraRen.WPF.ViewModels.Pages
{
    public partial class OverviewPageViewModel : PageViewModelBase
    {
        public OverviewPageViewModel(UserData currentUser, DateTimeRangeData dateTimeRange, MeasurementsData measurementsData) : base(currentUser, measurementsData, dateTimeRange) 
        {
            // Each generated property setter calls its On…Changed handler. Keeping the flag false
            // until InitPage returns stops the initial assignments from writing into DateTimeRange
            // and firing update events.
            _isInitialized = false;
            InitPage();
            _isInitialized = true;
        }

        // ------------------------------------------------------------------------------
        #region Initialize

        protected override void InitPage()
        {
            InitUser(CurrentUser);
            InitTimeRange(DateTimeRange);
            InitMeasurements(Measurements);
        }

        private void InitUser(UserData user)
        {
            UserName = user.Name;
            UserGenderString = user.GenderString;
            UserAge = user.Age;
            UserAvatar = user.Avatar;
            UserBestValue = user.BestValue;
        }

        private void InitTimeRange(DateTimeRangeData dateTimeRange)
        {
            // From, To, the option lists and the current selections are taken from a
            // DateTimeRangeModel built from the data, not read directly from DateTimeRangeData.
            DateTimeRangeModel dateTimeRangeModel = new DateTimeRangeModel(dateTimeRange);
            DateTimeRangeFrom = dateTimeRangeModel.From;
            DateTimeRangeTo = dateTimeRangeModel.To;
            TimePeriodOptionList = dateTimeRangeModel.TimePeriodOptionList;
            TimePeriodSelect = dateTimeRangeModel.TimePeriodSelect;
            DatePeriodOptionList = dateTimeRangeModel.DatePeriodOptionList;
            DatePeriodSelect = dateTimeRangeModel.DatePeriodSelect;
        }


        private void InitMeasurements(MeasurementsData measurementsData)
        {
            MeasurementsTotal = measurementsData.Total;
            // When there is no last measurement, the null-conditional leaves both the date and
            // time strings null. Otherwise they are formatted with the current culture's short
            // patterns.
            MeasurementsLastDate = measurementsData.LastDateTime?.ToShortDateString();
            MeasurementsLastTime = measurementsData.LastDateTime?.ToShortTimeString();
            MeasurementsAveragePEF = measurementsData.AveragePef;
            MeasurementsAverageFEV1 = measurementsData.AverageFev1;
        }
        #endregion Initialize
        // ------------------------------------------------------------------------------
        #region Observables

        [ObservableProperty] private string _userName;
        [ObservableProperty] private string _userGenderString;
        [ObservableProperty] private int? _userAge;
        [ObservableProperty] private string _userAvatar;
        [ObservableProperty] private int _userBestValue;
        [ObservableProperty] private DateTime? _dateTimeRangeFrom;
        [ObservableProperty] private DateTime? _dateTimeRangeTo;
        [ObservableProperty] private List<SelectOptionModel> _timePeriodOptionList;
        [ObservableProperty] private SelectOptionModel _timePeriodSelect;
        [ObservableProperty] private List<SelectOptionModel> _datePeriodOptionList;
        [ObservableProperty] private SelectOptionModel _datePeriodSelect;
        [ObservableProperty] private int _measurementsTotal;
        [ObservableProperty] private string _measurementsLastDate;
        [ObservableProperty] private string _measurementsLastTime;
        [ObservableProperty] private double _measurementsAveragePEF;
        [ObservableProperty] private double _measurementsAverageFEV1;

        /// <summary>
        /// Stays false during construction and is set to true once InitPage has filled every
        /// property. The four change handlers check it first.
        /// </summary>
        private bool _isInitialized;

        #endregion Observables
        // ------------------------------------------------------------------------------
        #region ObservableChangedMethods

        partial void OnDateTimeRangeFromChanged(DateTime? oldValue, DateTime? newValue)
        {
            if (!_isInitialized) return;
            // Changes the DateTimeRange held by the base in place, so subscribers receive that
            // same instance with the new bound already set.
            DateTimeRange.From = newValue;
            this.OnDateTimeRangeUpdate?.Invoke(this.DateTimeRange);
        }
        partial void OnDateTimeRangeToChanged(DateTime? oldValue, DateTime? newValue)
        {
            if (!_isInitialized) return;
            // Same pattern as From: the bound is updated in place first, then
            // OnDateTimeRangeUpdate fires, so listeners see the new value.
            DateTimeRange.To = newValue;
            this.OnDateTimeRangeUpdate?.Invoke(this.DateTimeRange);
        }
        partial void OnTimePeriodSelectChanged(SelectOptionModel oldValue, SelectOptionModel newValue)
        {
            if (!_isInitialized) return;
            // The option's Value becomes the time period. A separate event is raised so listeners
            // can tell a period change from a change of the date bounds.
            DateTimeRange.TimePeriod = newValue.Value;
            this.OnTimePeriodUpdate?.Invoke(this.DateTimeRange);
        }
        partial void OnDatePeriodSelectChanged(SelectOptionModel oldValue, SelectOptionModel newValue)
        {
            if (!_isInitialized) return;
            // Mirrors the time-period handler for the date-period selection and raises
            // OnDatePeriodUpdate.
            DateTimeRange.DatePeriod = newValue.Value;
            this.OnDatePeriodUpdate?.Invoke(this.DateTimeRange);
        }

        #endregion ObservableChangedMethods
        // ------------------------------------------------------------------------------
       #region Events
        public event Action<DateTimeRangeData> OnDateTimeRangeUpdate;
        /// <summary>
        /// All three events pass the whole DateTimeRangeData rather than only the changed field, so
        /// a handler can re-query with the complete range.
        /// </summary>
        public event Action<DateTimeRangeData> OnTimePeriodUpdate;
        public event Action<DateTimeRangeData> OnDatePeriodUpdate;
        #endregion Events
    }
}
