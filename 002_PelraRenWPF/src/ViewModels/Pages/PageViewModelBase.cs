/*
 * Holds the state shared by page view models: a current user, a user list, measurements, PFM data
 * and a date-time range. Each public property reads its backing field but writes through a
 * protected virtual setter, so a derived page can override a setter to react to new values. Each
 * constructor sets only the properties it receives, through those same setters, and leaves the
 * rest null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using PelraRen.WPF.Models.Shared;
using System.Collections.Generic;

namespace PelraRen.WPF.ViewModels.Pages
{
    public abstract class PageViewModelBase : ObservableObject, IPageViewModel
    {
        private UserData _currentUser;
        private List<UserData> _userList;
        private MeasurementsData _measurements;
        private List<PfmData> _pfmDataList;
        private DateTimeRangeData _dateTimeRange;

        /// <summary>
        /// Nothing in this class calls InitPage, so each derived page decides when it runs.
        /// </summary>
        protected abstract void InitPage();

        public UserData CurrentUser
        {
            get { return _currentUser; }
            set { SetCurrentUser(value); }
        }
        public List<UserData> UserList
        {
            get { return _userList; }
            set { SetUserList(value); }
        }
        public MeasurementsData Measurements
        {
            get { return _measurements; }
            set { SetMeasurements(value); }
        }
        public List<PfmData> PfmDataList
        {
            get { return _pfmDataList; }
            set { SetPfmDataList(value); }
        }
        public DateTimeRangeData DateTimeRange
        {
            get { return _dateTimeRange; }
            set { SetDateTimeRange(value); }
        }

        public PageViewModelBase() { }
        /// <summary>
        /// Each constructor assigns through the properties, so an overridden setter runs during
        /// base construction, before the derived constructor body, when fields set in that body are
        /// still at their defaults.
        /// </summary>
        public PageViewModelBase(UserData currentUser, List<UserData> userList)
        {
            CurrentUser = currentUser;
            UserList = userList;
        }
        public PageViewModelBase(UserData currentUser, MeasurementsData measurementsData, DateTimeRangeData dateTimeRange)
        {
            CurrentUser = currentUser;
            Measurements = measurementsData;
            DateTimeRange = dateTimeRange;
        }
        public PageViewModelBase(UserData currentUser, MeasurementsData measurementsData, DateTimeRangeData dateTimeRange, List<PfmData> pfmDataList)
        {
            CurrentUser = currentUser;
            Measurements = measurementsData;
            DateTimeRange = dateTimeRange;
            PfmDataList = pfmDataList;
        }
        public PageViewModelBase(UserData currentUser)
        {
            CurrentUser = currentUser;
        }
        public PageViewModelBase(List<UserData> userList)
        {
            UserList = userList;
        }
        public PageViewModelBase(MeasurementsData measurementsData)
        {
            Measurements = measurementsData;
        }
        public PageViewModelBase(DateTimeRangeData dateTimeRange)
        {
            DateTimeRange = dateTimeRange;
        }
        public PageViewModelBase(List<PfmData> pfmDataList)
        {
            PfmDataList = pfmDataList;
        }

        /// <summary>
        /// The base setters only store the value; even though the class derives from
        /// ObservableObject, they raise no property-change notification, so an override must raise
        /// one if the UI needs it.
        /// </summary>
        protected virtual void SetCurrentUser(UserData currentUser)
        {
            _currentUser = currentUser;
        }
        protected virtual void SetUserList(List<UserData> userList)
        {
            _userList = userList;
        }
        protected virtual void SetMeasurements(MeasurementsData measurementsData)
        {
            _measurements = measurementsData;
        }
        protected virtual void SetPfmDataList(List<PfmData> pfmDataList)
        {
            _pfmDataList = pfmDataList;
        }
        protected virtual void SetDateTimeRange(DateTimeRangeData dateTimeRange)
        {
            // Unlike the other setters, this one stores the result of Clone rather than the
            // argument itself.
            _dateTimeRange = dateTimeRange.Clone();
        }
    }
}
