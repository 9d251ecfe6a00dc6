/*
 * Main window view model that owns the session state shared by all pages: the selected user, the
 * active date/time range and the loaded peak-flow records. Pages are registered as factories with
 * a NavigationService. Each factory builds a fresh page view model from the current fields and
 * subscribes this class's handlers to its events. The handlers write to the database or to the
 * PF200 meter, update the shared fields, and then call RefreshPage to rebuild the current page.
 * The view must assign the dialog and snackbar delegates and HWnd, then call InitPF200Connect,
 * before the user can sync or change best values.
 */
using AutoUpdaterDotNET;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Config;
using PelraRen.WPF.DataAccess.DbModel;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Services;
using PelraRen.WPF.Services.Navigation;
using PelraRen.WPF.Services.PF200;
using PelraRen.WPF.Services.Report;
using PelraRen.WPF.ViewModels.Pages;
using PelraRen.WPF.Views.Pages;
using PelraRen.WPF.Views.Windows;
using VallerixCommand.Core.Commands.PF200;
using VallerixCommand.Core.Device.PF200;
using VallerixCommand.Core.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Wpf.Ui.Controls;


namespace PelraRen.WPF.ViewModels.Windows
{
    public partial class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// Shows the failure to the user in the window's snackbar.
        /// </summary>
        private void ProcessAppException(AppException ex, [CallerMemberName] string source = "")
        {
            ShowSnackbarAsync?.Invoke("Error", $"{ex.Message} ({ex.ErrorCode})", ControlAppearance.Danger, null!, 5);
        }

        /// <summary>
        /// Overload for any other exception type; it shows only the message, since a plain
        /// exception carries no app error code.
        /// </summary>
        private void ProcessAppException(Exception ex, [CallerMemberName] string source = "")
        {
            ShowSnackbarAsync?.Invoke("Error", ex.Message, ControlAppearance.Danger, null!, 5);
        }


        /// <summary>
        /// Assigned from the data page view model whenever the Data factory runs, and invoked by
        /// OnDeletePfm before the database row is removed.
        /// </summary>
        public Action<PfmData> DeletePfmRequested { get; set; } = null!;
        /// <summary>
        /// Forwards the meter's connection state to the data page. It stays null until the Data
        /// page has been built, which is why the PF200 handlers call it with ?.
        /// </summary>
        public Action<bool> DataPageDeviceConnected { get; set; } = null!;
        public Action OnInitPF200Connect { get; set; } = null!;
        /// <summary>
        /// Supplied by the view. It stays null during construction, so nothing reached from the
        /// constructor may show a snackbar.
        /// </summary>
        public Func<string, string, ControlAppearance, IconElement, double, Task> ShowSnackbarAsync { get; set; } = null!;
        /// <summary>
        /// Supplied by the view. The arguments are the message, the primary button captions, an
        /// unused empty string, the default button caption and a flag. The returned int is compared
        /// against ShowDialog.Type.Button or SyncDateTime.Type values.
        /// </summary>
        public Func<string, string[], string, string, bool, Task<int>> ShowDialogAsync { get; set; } = null!;

        [ObservableProperty]
        private string _appName;

        [ObservableProperty]
        private string _appVersion;

        [ObservableProperty]
        private string _appShortName;

        [ObservableProperty]
        private string _appTitle;

        [ObservableProperty]
        private string _currentPageKey;

        /// <summary>
        /// The four menu icon properties are computed from CurrentPageKey, so bindings learn about
        /// their change only through these explicit notifications.
        /// </summary>
        partial void OnCurrentPageKeyChanged(string oldValue, string newValue)
        {
            OnPropertyChanged(nameof(OverviewIcon));
            OnPropertyChanged(nameof(DataIcon));
            OnPropertyChanged(nameof(ProfileIcon));
            OnPropertyChanged(nameof(SettingsIcon));
        }

        /// <summary>
        /// Each icon is resolved by comparing its menu key with the current page key, which gives
        /// the active page a distinct icon.
        /// </summary>
        public string OverviewIcon => IconHelper.GetMenuIcon("Overview", CurrentPageKey);
        public string DataIcon => IconHelper.GetMenuIcon("Data", CurrentPageKey);
        public string ProfileIcon => IconHelper.GetMenuIcon("Profile", CurrentPageKey);
        public string SettingsIcon => IconHelper.GetMenuIcon("Settings", CurrentPageKey);

        [ObservableProperty]
        private object _currentPage;

        private NavigationService _navigation;

        [ObservableProperty]
        private object _initializePage;

        [ObservableProperty]
        private Visibility _initializePageVisibility = Visibility.Collapsed;

        [ObservableProperty]
        private string _buttonAboutIconEnabled;

        [ObservableProperty]
        private string _buttonSyncIconEnabled;

        [ObservableProperty]
        private string _buttonSyncIconDisabled;

        [ObservableProperty]
        private string _buttonHelpIconEnabled;

        [ObservableProperty]
        private bool _buttonSyncIsEnabled;

        [ObservableProperty]
        private bool _versionFlyoutIsOpen;

        private OverviewPageViewModel _overviewPageViewModel;

        private SettingsPageViewModel _settingsPageViewModel;

        private ProfilePageViewModel _profilePageViewModel;

        private DataPageViewModel _dataPageViewModel;

        /// <summary>
        /// Created in InitPF200Connect, not in the constructor. Every meter command path
        /// dereferences it, so it must exist before sync or best-value updates run.
        /// </summary>
        private PF200Services _pf200;

        /// <summary>
        /// Read only when the Data page is built, so a page built earlier learns of later changes
        /// through DataPageDeviceConnected.
        /// </summary>
        private bool _isPf200Connected = false;

        /// <summary>
        /// The active profile shared by all pages. Handlers replace it when switching, adding,
        /// deleting or reverting a user.
        /// </summary>
        private UserData _user;

        /// <summary>
        /// Range used to filter records for the Overview and Data pages and for the reports.
        /// Handlers normalise it to whole days before refreshing.
        /// </summary>
        private DateTimeRangeData _dateTimeRange;

        /// <summary>
        /// Reassigned with either the whole record set or the range-filtered set, depending on the
        /// caller.
        /// </summary>
        private List<PfmData> _pfmDataList;

        /// <summary>
        /// Queries the database on every read, so it reflects profile inserts and deletes without
        /// any cached flag. A null or empty result counts as not initialised.
        /// </summary>
        public bool IsProfileInitialized
        {
            get
            {
                IEnumerable<Profile> profiles = Services.DbService.Profile.GetAll();
                return profiles != null && profiles.Any();
            }
        }

        /// <summary>
        /// Native window handle passed to PF200Services. It must be set before InitPF200Connect is
        /// called.
        /// </summary>
        public IntPtr HWnd { get; set; }

        private UpdateService _updateService;

        /// <summary>
        /// App info is set first so title bindings have values, then InitWindow builds navigation
        /// and opens the first page.
        /// </summary>
        public MainWindowViewModel()
        {
            InitAppInfo();
            InitWindow();
        }

        private void InitAppInfo()
        {
            // If the informational version attribute is missing, the null flows through and
            // AppVersion becomes just "V".
            string appVersion = Assembly.GetExecutingAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            AppName = "Asthma Analyzer+";
            AppShortName = "AA+";
            AppVersion = $"V{appVersion}";
            AppTitle = $"{AppName}";

            ButtonAboutIconEnabled = IconHelper.GetIcon("button_about", "enabled");
            ButtonSyncIconEnabled = IconHelper.GetIcon("button_sync", "enabled");
            ButtonSyncIconDisabled = IconHelper.GetIcon("button_sync", "disabled");
            ButtonHelpIconEnabled = IconHelper.GetIcon("button_help", "enabled");
        }

        private void InitWindow()
        {
            // When first-run setup is pending, the initialise overlay is shown above whichever
            // page InitWindow opens below.
            SetInitializePage(IniConfig.IsInitialized);

            // An unknown or missing selected profile id yields an empty UserData, so the window
            // can still open with no profiles.
            Profile currentProfile = Services.DbService.Profile.GetById(DbConfig.SelectedProfileId);
            _user = currentProfile != null ? new UserData(currentProfile) : new UserData();

            // The thread culture patterns are set before any page is built, so the first page
            // formats dates in the user's chosen style.
            SetDateTimeFormat(_user);

            // The full, unfiltered record list seeds the initial range. GetDateTimeRange spans
            // from the earliest to the latest measurement, or both ends are now when there are no
            // records.
            _pfmDataList = GetPfmDataList(_user);
            _dateTimeRange = GetDateTimeRange(_pfmDataList);

            // The factories below are closures over this instance, so they read _user and
            // _dateTimeRange at the time a page is built, not at the time of registration.
            _navigation = new NavigationService();

            // The Overview factory computes measurement statistics for the current range and hooks
            // the three range events, which all end in RefreshPage.
            _navigation.Configure("Overview", () =>
            {
                MeasurementsData measurementsData = GetMeasurementsData(_user, _dateTimeRange);

                _overviewPageViewModel = new OverviewPageViewModel(_user, _dateTimeRange, measurementsData);
                _overviewPageViewModel.OnDateTimeRangeUpdate += OnDateTimeRangeUpdate;
                _overviewPageViewModel.OnDatePeriodUpdate += OnDatePeriodUpdate;
                _overviewPageViewModel.OnTimePeriodUpdate += OnTimePeriodUpdate;

                return new OverviewPage(_overviewPageViewModel);
            });

            // The Data factory also narrows _pfmDataList to the current range, so after visiting
            // this page the field holds filtered rows.
            _navigation.Configure("Data", () =>
            {
                MeasurementsData measurementsData = GetMeasurementsData(_user, _dateTimeRange);
                _pfmDataList = GetPfmDataList(_user, _dateTimeRange);

                _dataPageViewModel = new DataPageViewModel(_user, _dateTimeRange, measurementsData, _pfmDataList, _isPf200Connected);
                _dataPageViewModel.OnDeletePfm += OnDeletePfm;
                _dataPageViewModel.OnUpdatePfm += OnUpdatePfm;
                _dataPageViewModel.OnUpdateBestValue += OnUpdateBestValue;
                _dataPageViewModel.OnDateTimeRangeUpdate += OnDateTimeRangeUpdate;
                _dataPageViewModel.OnDatePeriodUpdate += OnDatePeriodUpdate;
                _dataPageViewModel.OnTimePeriodUpdate += OnTimePeriodUpdate;
                _dataPageViewModel.OnDownloadPdf += OnDownloadPdf;
                _dataPageViewModel.OnDownloadCsv += OnDownloadCsv;

                // These two window-level delegates are rebound to the newest data page view model
                // on every build, so older page instances stop receiving them.
                DeletePfmRequested = _dataPageViewModel.DeletePfmRequested;
                DataPageDeviceConnected = _dataPageViewModel.DeviceConnected;

                return new DataPage(_dataPageViewModel);
            });

            // The Profile factory passes the full user list so the page can switch users. It also
            // passes a delegate that checks e-mail uniqueness case-insensitively against all
            // profiles.
            _navigation.Configure("Profile", () =>
            {
                _profilePageViewModel = new ProfilePageViewModel(_user, GetUserList());
                _profilePageViewModel.OnSwitchUser += OnSwitchUser;
                _profilePageViewModel.OnSaveProfile += OnSaveProfile;
                _profilePageViewModel.OnAddUser += OnAddUser;
                _profilePageViewModel.OnDeleteUser += OnDeleteUser;
                _profilePageViewModel.CheckEmailDuplicate = (email) => CheckEmailDuplicate(email);

                return new ProfilePage(_profilePageViewModel);
            });

            _navigation.Configure("Settings", () =>
            {
                _settingsPageViewModel = new SettingsPageViewModel(_user);
                _settingsPageViewModel.OnSaveSettings += OnSaveSettings;
                _settingsPageViewModel.OnImportData += OnImportData;
                _settingsPageViewModel.OnExportData += OnExportData;

                return new SettingsPage(_settingsPageViewModel);
            });

            // At this point ShowDialogAsync is still null. Choosing Profile when no profile exists
            // avoids NavigatePage's dialog branch, and the page view models are still null, so the
            // pending-edit check passes.
            if (IsProfileInitialized)
            {
                NavigatePage("Overview");
            }
            else
            {
                NavigatePage("Profile");
            }

            // When the update service reports a newer version, the user is asked, with [:VER]
            // replaced by the reported version. On Yes, the download URL is opened through the
            // shell, and a launch failure is reported in the snackbar.
            _updateService = new UpdateService(PathConfig.UpdateXmlUrl);
            _updateService.OnUpdate += async (UpdateInfoEventArgs args) =>
            {
                int response = await ShowDialogAsync(LanguageManager.Instance["Dialog_Update_AlertMessage"].Replace("[:VER]", args.CurrentVersion), new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

                if (response == ShowDialog.Type.Button.Primary)
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(args.DownloadURL)
                        {
                            UseShellExecute = true
                        });
                    }
                    catch (Exception ex)
                    {
                        ProcessAppException(ex);
                    }
                }
            };
        }

        /// <summary>
        /// Builds the first-run overlay. Once the user picks a unit, the unit is stored, the ini
        /// flag is set so the overlay is skipped on later starts, the overlay is removed and the
        /// quick guide is opened.
        /// </summary>
        private void SetInitializePage(bool isInitialized)
        {
            if (!isInitialized)
            {
                InitializePageViewModel viewModel = new InitializePageViewModel();
                viewModel.OnInitialize += (unit) =>
                {
                    DbConfig.Unit = unit;

                    IniConfig.IsInitialized = true;
                    InitializePageVisibility = Visibility.Collapsed;
                    InitializePage = null;

                    OpenLocalPdf("AA+_QuickGuide.pdf");
                };

                InitializePage = new InitializePage(viewModel);
                InitializePageVisibility = Visibility.Visible;
            }
            else
            {
                InitializePageVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Resolves the file next to the application base directory and hands it to the shell so
        /// the system's default PDF viewer opens it.
        /// </summary>
        private void OpenLocalPdf(string fileName)
        {
            try
            {
                string pdfPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);

                if (File.Exists(pdfPath))
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = pdfPath,
                        UseShellExecute = true
                    });

                    return;
                }

                // A missing guide is raised as an AppException so it goes through the same
                // handling as other app errors, as does a failure to open it.
                throw new AppException(ErrorCode.Pdf.FileNotFound, "Quick Guide PDF not found");
            }
            catch (AppException ex)
            {
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        [RelayCommand]
        private void VersionFlyout()
        {
            VersionFlyoutIsOpen = !VersionFlyoutIsOpen;
        }

        /// <summary>
        /// Meter sync runs in two separate passes. If the meter clock needs correcting, this call
        /// only fixes the clock and returns. A later call, with a correct clock, imports the
        /// records.
        /// </summary>
        [RelayCommand]
        private async void SyncData()
        {
            try
            {
                PF200Parsing pf200Parsing = new PF200Parsing();
                // Reads the meter clock first. The comparison time is taken right after the reply,
                // so the drift check sees the current local time.
                Command commandRTC = await _pf200.SendCommandAsync(Read.Clock);
                DateTime dateTimeNow = DateTime.Now;

                bool syncRTC = false;
                try
                {
                    // IsOverTwoMinutes compares the meter time with local time. If parsing fails
                    // with any other ParsingException code, syncRTC stays false and the import
                    // path runs.
                    syncRTC = pf200Parsing.GetClock(commandRTC).IsOverTwoMinutes(dateTimeNow);
                }
                catch (VallerixCommand.Core.Exceptions.ParsingException ex)
                {
                    // An unreadable meter clock is treated like a drifted clock, so the user is
                    // offered a resync instead of getting an error.
                    if (ex.ErrorCode == VallerixCommand.Core.Exceptions.ParsingException.InvalidClock) syncRTC = true;
                }

                if (syncRTC == true)
                {
                    // Two primary choices are offered, clear-and-set or set-only, and the result
                    // is matched against SyncDateTime.Type values, not ShowDialog button values.
                    int response = await ShowDialogAsync(
                        LanguageManager.Instance["ViewController_AlertMessage_PFMDifferentTime"],
                        new string[] { LanguageManager.Instance["ViewController_AlertMessage_PFMDifferentTime_SyncTimeClear"],
                        LanguageManager.Instance["ViewController_AlertMessage_PFMDifferentTime_SyncTimeOnly"] },
                         
                        "",
                        LanguageManager.Instance["Dialog_No"],
                        true);

                    switch (response)
                    {
                        case SyncDateTime.Type.No:
                            break;

                        // Memory is cleared before the clock is written, so no records stamped
                        // with the wrong time remain on the meter.
                        case SyncDateTime.Type.SyncDateTimeClear:
                        {
                            await _pf200.SendCommandAsync(Clear.Memory);

                            await _pf200.SendCommandAsync(Write.Clock(DateTime.Now));
                            break;
                        }

                        case SyncDateTime.Type.SyncDateTimeOnly:
                        {
                            await _pf200.SendCommandAsync(Write.Clock(DateTime.Now));
                            break;
                        }
                    }
                }
                else
                {
                    // The modal window blocks until the user picks which profile receives the
                    // readings. Cancelling skips the import entirely.
                    SyncDataWindowViewModel viewModel = new SyncDataWindowViewModel(_user, GetUserList());
                    new SyncDataWindow(viewModel).ShowDialog();

                    if (viewModel.IsConfirmed)
                    {
                        // Switching first makes _user, the selected profile id and the refreshed
                        // view all refer to the target user before records are stored under
                        // _user.Id.
                        SwitchUser(viewModel.SelectedUser);

                        if (_pf200 != null)
                        {
                            // A full memory dump can be slow, hence the longer 15000 ms timeout.
                            // Any reply code other than 47 is raised as ReadNull, which the catch
                            // turns into a no-data dialog.
                            Command command = await _pf200.SendCommandAsync(Read.Memory, commandTimeoutMs: 15000);

                            if (command.CommandCode != 47)
                            {
                                throw new AppException(ErrorCode.PF200.ReadNull, "No data read from PF200");
                            }

                            // If the parsed array is empty, records.Max below throws
                            // InvalidOperationException, which lands in the general catch and is
                            // shown in the snackbar.
                            Record[] records = pf200Parsing.GetRecords(command);

                            // The profile's stored best value is captured before any update, and
                            // it is the one compared against the highest PEF in the batch.
                            int bestValue = _user.BestValue;
                            command = await _pf200.SendCommandAsync(Read.BestValue);
                            pf200Parsing.GetBestValue(command);

                            // Example: with a stored best of 450 and batch PEFs 430, 470 and 460,
                            // the max is 470, which is greater than 450. A Measure-type user is
                            // updated silently, while any other type is asked first, with [:BV]
                            // set to 470.
                            int maxPefValue = records.Max(record => record.PEF);
                            if (maxPefValue > bestValue)
                            {
                                if (_user.BestValueType == BestValue.Type.Measure)
                                {
                                    await UpdateBestValueMeasure(maxPefValue);
                                }
                                else
                                {
                                    int response = await ShowDialogAsync(LanguageManager.Instance["ViewController_AlertMessage_PFMAsk"].Replace("[:BV]", maxPefValue.ToString()), new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

                                    if (response == ShowDialog.Type.Button.Primary)
                                    {
                                        await UpdateBestValueMeasure(maxPefValue);
                                    }
                                }
                            }
                            else
                            {
                                // When no new best value was found, the profile's value is written
                                // back to the meter so both sides agree.
                                await _pf200.SendCommandAsync(Write.BestValue(bestValue));
                            }

                            // One failed insert makes allStored false without stopping the loop,
                            // so the remaining records are still stored.
                            bool allStored = true;
                            foreach (VallerixCommand.Core.Device.PF200.Record record in records)
                            {
                                Pfm pfm = new Pfm()
                                {
                                    AccountID = _user.Id,
                                    Fev1Value = record.FEV1,
                                    PefValue = record.PEF,
                                    MeasureDateTime = record.DateTime,
                                    Note = "",
                                };

                                // PfmInsert treats an existing identical record as success, so
                                // re-syncing the same memory adds no duplicates and does not block
                                // the clear.
                                allStored &= PfmInsert(pfm);
                            }

                            // The meter memory is cleared only after every record has been stored
                            // in the database, and only when the user setting asks for it.
                            if (DbConfig.SyncAfterClear == SyncAfterClear.Type.Clear && allStored)
                            {
                                await _pf200.SendCommandAsync(Clear.Memory);
                            }

                            // After storing, the full record list and range are reloaded, Overview
                            // is requested, and RefreshPage rebuilds the current page with the new
                            // data before the success dialog.
                            await Task.Delay(50);
                            _pfmDataList = GetPfmDataList(_user);
                            _dateTimeRange = GetDateTimeRange(_pfmDataList);
                            NavigatePage("Overview");
                            RefreshPage();
                            await ShowDialogAsync(LanguageManager.Instance["ViewController_AlertMessage_PFMTransferSuccess"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                        }
                    }
                }
            }
            catch (AppException ex)
            {
                // Every app error goes to the snackbar first. ReadNull also gets a dialog, while a
                // read timeout gets only the snackbar.
                ProcessAppException(ex);

                switch (ex.ErrorCode)
                {
                    case ErrorCode.PF200.ReadNull:
                        await ShowDialogAsync(LanguageManager.Instance["ViewController_AlertMessage_NoData"], new string[] { "" }, "", "OK", false);
                        break;

                    case ErrorCode.PF200.ReadTimeout:
                        break;
                }
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        [RelayCommand]
        private void Help()
        {
            try
            {
                Process.Start(new ProcessStartInfo(PathConfig.HelpUrl)
                {
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }
        /// <summary>
        /// When the visible Profile or Settings page has unsaved edits, this starts that page's
        /// save prompt and returns false. The caller then abandons the navigation, so the user must
        /// navigate again after answering.
        /// </summary>
        private bool TryCommitPendingEdits()
        {
            // Profile
            if (_profilePageViewModel?.IsEdited == true && CurrentPageKey == "Profile")
            {
                // The page copies its form fields into its CurrentUser before the save handler
                // receives that object.
                _profilePageViewModel.UpdateCurrentUserFromProfile();
                OnSaveProfile(_profilePageViewModel.CurrentUser);
                return false;
            }

            // Settings
            if (_settingsPageViewModel?.IsEdited == true && CurrentPageKey == "Settings")
            {
                _settingsPageViewModel.UpdateCurrentUserFromSettings();
                OnSaveSettings(_settingsPageViewModel.CurrentUser);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Bound to the menu buttons. The order is: commit pending edits, then force Profile when
        /// no profile exists, then skip a reload of the page already shown.
        /// </summary>
        [RelayCommand]
        private async void NavigatePage(string pageKey)
        {
            if (!TryCommitPendingEdits())
            {
                return;
            }

            // Without any profile, every page except Profile is refused with a dialog and the
            // request is redirected to Profile.
            if (IsProfileInitialized == false && pageKey != "Profile")
            {
                await ShowDialogAsync(LanguageManager.Instance["ViewController_AlertMessage_SystemNotUser"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                pageKey = "Profile";
            }

            // After a redirect to Profile, this also stops a reload when Profile is already shown.
            if (pageKey == CurrentPageKey)
            {
                return;
            }

            LoadPage(pageKey);
        }

        /// <summary>
        /// Runs on the dispatcher thread because it can be reached from async continuations and
        /// from meter events. CurrentPage and CurrentPageKey are taken from the service after it
        /// navigates.
        /// </summary>
        private void LoadPage(string pageKey)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => 
            {
                _navigation.Navigate(pageKey);
                CurrentPage = _navigation.CurrentPage;
                CurrentPageKey = _navigation.CurrentKey;
            }));
        }

        /// <summary>
        /// Reapplies the user's date and time patterns before reloading, so a format change made in
        /// Settings shows on the rebuilt page.
        /// </summary>
        private void RefreshPage()
        {
            SetDateTimeFormat(_user);
            LoadPage(CurrentPageKey);
        }

        /// <summary>
        /// Widens the chosen range to whole days and clears the preset period. It relies on the
        /// page factories reading _dateTimeRange when RefreshPage rebuilds the page.
        /// </summary>
        private void OnDateTimeRangeUpdate(DateTimeRangeData dateTimeRangeData)
        {
            _dateTimeRange = dateTimeRangeData;
            // Example: From at day 5, 14:30 becomes day 5, 00:00. To at day 4, 09:00 becomes day
            // 4, 23:59:59.9999999, which is earlier than From, so the check below moves To to the
            // last tick of day 5.
            _dateTimeRange.From = _dateTimeRange.From?.Date;
            _dateTimeRange.To = _dateTimeRange.To?.Date.AddDays(1).AddTicks(-1);

            if (_dateTimeRange.From.HasValue && _dateTimeRange.To.HasValue)
            {
                if (_dateTimeRange.To.Value < _dateTimeRange.From.Value)
                {
                    _dateTimeRange.To = _dateTimeRange.From.Value.AddDays(1).AddTicks(-1);
                }
            }

            // A custom range no longer matches a preset, so the period selector is reset to None.
            _dateTimeRange.DatePeriod = DatePeriod.Type.None;
            RefreshPage();
        }

        /// <summary>
        /// The incoming range is ignored except for its DatePeriod. The range is rebuilt from all
        /// of the user's records, and the time period resets to FullDay through GetDateTimeRange.
        /// </summary>
        private void OnDatePeriodUpdate(DateTimeRangeData dateTimeRangeData)
        {
            List<PfmData> pfmDataList = GetPfmDataList(_user);
            _dateTimeRange = GetDateTimeRange(pfmDataList);
            _dateTimeRange.From = _dateTimeRange.From?.Date;
            _dateTimeRange.To = _dateTimeRange.To?.Date.AddDays(1).AddTicks(-1);
            _dateTimeRange.DatePeriod = dateTimeRangeData.DatePeriod;

            // For the seven- and thirty-day presets, the period value itself is the day count.
            // From is today shifted back by that value minus one, and To is the end of today, so
            // the range covers that many calendar days ending today.
            switch (dateTimeRangeData.DatePeriod)
            {
                case DatePeriod.Type.SevenDays:
                case DatePeriod.Type.ThirtyDays:
                    _dateTimeRange.From = DateTime.Today.AddDays(-dateTimeRangeData.DatePeriod + 1);
                    _dateTimeRange.To = DateTime.Today.AddDays(1).AddTicks(-1);
                    break;
            }

            RefreshPage();
        }

        /// <summary>
        /// Only whole-day normalisation is applied. The incoming DatePeriod and TimePeriod are kept
        /// as they are, and the AM/PM filter takes effect in GetPfmDataList.
        /// </summary>
        private void OnTimePeriodUpdate(DateTimeRangeData dateTimeRangeData)
        {
            _dateTimeRange = dateTimeRangeData;
            _dateTimeRange.From = _dateTimeRange.From?.Date;
            _dateTimeRange.To = _dateTimeRange.To?.Date.AddDays(1).AddTicks(-1);

            RefreshPage();
        }

        private async void OnSwitchUser(UserData currentUser)
        {
            SwitchUser(currentUser);
        }

        private async void OnAddUser(UserData currentUser)
        {
            AddUser(currentUser);
        }

        /// <summary>
        /// The e-mail shown is taken from the edited user. A No answer reloads the selected profile
        /// from the database, which discards the edits on the page.
        /// </summary>
        private async void OnSaveProfile(UserData currentUser)
        {
            int response = await ShowDialogAsync(LanguageManager.Instance["ProfileController_AlertMessage_AskSaveUser"].Replace("[:EM]", currentUser.Email), new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

            if (response == ShowDialog.Type.Button.Default)
            {
                _user = GetUserList().FirstOrDefault(user => user.Id == DbConfig.SelectedProfileId) ?? new UserData();
                RefreshPage();
            }
            else if (response == ShowDialog.Type.Button.Primary)
            {
                SaveProfile(currentUser);
            }
        }

        /// <summary>
        /// The selection is persisted through DbConfig before the range is recomputed from the new
        /// user's full record list and the page is rebuilt.
        /// </summary>
        private void SwitchUser(UserData currentUser)
        {
            DbConfig.SelectedProfileId = currentUser.Id;
            _user = currentUser;

            _pfmDataList = GetPfmDataList(_user);
            _dateTimeRange = GetDateTimeRange(_pfmDataList);

            RefreshPage();
        }

        /// <summary>
        /// The new user is not saved here. It only becomes current with unit-derived defaults until
        /// the Profile page saves it.
        /// </summary>
        private void AddUser(UserData currentUser)
        {
            _user = currentUser;

            // Region, unit, and date and time formats all follow the unit chosen on the first-run
            // page.
            _user.Region = DbConfig.Unit;
            _user.UnitType = DbConfig.Unit;
            _user.DateFormat = DateFormatHelper.GetFormatTypeByUnit(_user.UnitType);
            _user.TimeFormat = TimeFormatHelper.GetFormatTypeByUnit(_user.UnitType);

            _pfmDataList = GetPfmDataList(_user);
            _dateTimeRange = GetDateTimeRange(_pfmDataList);

            RefreshPage();
        }

        /// <summary>
        /// An Id of 0 marks a profile that has not been saved yet, so it is inserted. Any other Id
        /// is updated in place.
        /// </summary>
        private async void SaveProfile(UserData currentUser)
        {
            try
            {
                Profile profile = new Profile(currentUser);

                if (profile.Id == 0)
                {
                    profile.Id = Services.DbService.Profile.Insert(profile);

                    bool inserted = profile.Id > 0;
                    // Rebuilding UserData from the inserted profile gives the caller's user the
                    // new database id, which is then stored as the selected profile.
                    currentUser = new UserData(profile);

                    if (!inserted)
                    {
                        throw new AppException(ErrorCode.Profile.InsertFailed, "Insert failed (retutn id = 0)");
                    }
                }
                else
                {
                    bool updated = Services.DbService.Profile.Update(profile);

                    if (!updated)
                    {
                        throw new AppException(ErrorCode.Profile.UpdateFailed, "Update failed");
                    }
                }

                _user = currentUser;
                DbConfig.SelectedProfileId = currentUser.Id;
                RefreshPage();
            }
            catch (AppException ex)
            {
                ProcessAppException(ex);
                // Empty name or e-mail errors also get a dialog on top of the snackbar. All other
                // app errors get only the snackbar.
                switch (ex.ErrorCode)
                {
                    case ErrorCode.Profile.EmailNull:
                    case ErrorCode.Profile.NameNull:
                        await ShowDialogAsync(LanguageManager.Instance["ProfileController_AlertMessage_EmptyField"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                        break;
                }
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        /// <summary>
        /// The user's measurements are removed before the profile. The view is then rebuilt around
        /// the first remaining profile, or an empty user when none is left.
        /// </summary>
        private void DeleteUser(UserData currentUser)
        {
            try
            {
                Profile profile = new Profile(currentUser);
                Services.DbService.PFM.DeleteByAccountId(profile.Id);
                bool deleted = Services.DbService.Profile.Delete(profile.Id);

                _user = GetUserList().FirstOrDefault() ?? new UserData();
                _pfmDataList = GetPfmDataList(_user);
                _dateTimeRange = GetDateTimeRange(_pfmDataList);
                RefreshPage();

                // The failure is raised only after the refresh, so the view already reflects
                // whatever the database now holds when the error appears.
                if (!deleted)
                {
                    throw new AppException(ErrorCode.Profile.DeleteFailed, "Delete failed");
                }
            }
            catch (AppException ex)
            {
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        /// <summary>
        /// The report uses the current range. Statistics and rows are both filtered by it, and the
        /// saved PDF is opened through the shell after the success dialog.
        /// </summary>
        private async void OnDownloadPdf()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = LanguageManager.Instance["CSVFile_DIalog_Save"];
                dialog.Filter = $"PDF(*.pdf)|*.pdf";
                dialog.FileName = $"AA+_PDF_Report_{DateTime.Now:yyyyMMddHHmmss}.pdf";
                dialog.DefaultExt = ".pdf";

                if (dialog.ShowDialog() == true)
                {
                    string filePath = dialog.FileName;

                    PdfReportService pdfReportService = new PdfReportService();

                    MeasurementsData measurementsData = GetMeasurementsData(_user, _dateTimeRange);
                    _pfmDataList = GetPfmDataList(_user, _dateTimeRange);

                    bool pdfResult = await pdfReportService.Generate(filePath, _user, _dateTimeRange, measurementsData, _pfmDataList);

                    if (pdfResult)
                    {
                        await ShowDialogAsync(LanguageManager.Instance["PDFFile_AlertMessage_Success"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                    }
                }
            }
            catch (AppException ex)
            {
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        /// <summary>
        /// Same flow as the PDF export, without opening the file. A false result from the generator
        /// shows no dialog.
        /// </summary>
        private async void OnDownloadCsv()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = LanguageManager.Instance["CSVFile_DIalog_Save"];
                dialog.Filter = $"CSV (*.csv)|*.csv";
                dialog.FileName = $"AA+_CSV_Report_{DateTime.Now:yyyyMMddHHmmss}.csv";
                dialog.DefaultExt = ".csv";

                if (dialog.ShowDialog() == true)
                {
                    string filePath = dialog.FileName;

                    CsvReportService csvReportService = new CsvReportService();

                    MeasurementsData measurementsData = GetMeasurementsData(_user, _dateTimeRange);
                    _pfmDataList = GetPfmDataList(_user, _dateTimeRange);

                    bool csvResult = await csvReportService.Generate(filePath, _user, _dateTimeRange, measurementsData, _pfmDataList);

                    if (csvResult)
                    {
                        await ShowDialogAsync(LanguageManager.Instance["CSVFile_AlertMessage_Success"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                    }
                }
            }
            catch (AppException ex)
            {
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        /// <summary>
        /// Saving settings stores the sync-after-clear choice globally in DbConfig. The remaining
        /// settings are saved on the profile through SaveProfile.
        /// </summary>
        private async void OnSaveSettings(UserData currentUser)
        {
            int response = await ShowDialogAsync(LanguageManager.Instance["SettingsController_AlertMessage_AskSaveUser"], new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

            if (response == ShowDialog.Type.Button.Default)
            {
                _user = GetUserList().FirstOrDefault(user => user.Id == DbConfig.SelectedProfileId) ?? new UserData();
                RefreshPage();
            }
            else if (response == ShowDialog.Type.Button.Primary)
            {
                DbConfig.SyncAfterClear = _settingsPageViewModel.SyncAfterClearSelected.Value;
                SaveProfile(currentUser);
            }
        }

        /// <summary>
        /// The finally block always reloads the full record list and range, but does not rebuild
        /// the page, so the view shows imported data on its next refresh.
        /// </summary>
        private async void OnImportData()
        {
            try
            {
                try
                {
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Title = "Select Backup";
                    dialog.Filter = "All (*.bak;*.datAA3XML)|*.bak;*.datAA3XML|AA+ Backup File (*.bak)|*.bak|AA Backup File (*.datAA3XML)|*.datAA3XML";
                    dialog.CheckFileExists = true;
                    dialog.CheckPathExists = true;

                    if (dialog.ShowDialog() == true)
                    {
                        string filePath = dialog.FileName;
                        // The extension is lowercased, so the filter's .datAA3XML files match the
                        // lowercase case label.
                        string ext = System.IO.Path.GetExtension(filePath).ToLower();

                        switch (ext)
                        {
                            case ".bak":
                                // A one-time import password from the ini file takes precedence
                                // and is removed after a successful import. Otherwise the app's
                                // own database password is used.
                                if (IniConfig.ImportDbPassword != null)
                                {
                                    await ImportDbService.ImportByDb(filePath, IniConfig.ImportDbPassword);
                                    IniConfig.RemoveImportDbPassword();
                                }
                                else
                                {
                                    await ImportDbService.ImportByDb(filePath, DbService.DbPassword);
                                }

                                await ShowDialogAsync(LanguageManager.Instance["SettingsController_AlertMessage_ImportSuccess"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                                break;

                            // Legacy XML imports are attached to the current user after a
                            // confirmation that shows the source user and reading count.
                            // Duplicates are skipped by PfmInsert.
                            case ".dataa3xml":
                                AAXmlData importAA = ImportDbService.ParseAAXml(filePath);
                                if (importAA != null)
                                {
                                    string message = $"{LanguageManager.Instance["SettingsController_AlertMessage_ImportAAXML_Title"]}\n{LanguageManager.Instance["SettingsController_AlertMessage_ImportAAXML_User"]}: {importAA.User}\n{LanguageManager.Instance["SettingsController_AlertMessage_ImportAAXML_NumberOfReadings"]}: {importAA.PfmListCount}\n{LanguageManager.Instance["SettingsController_AlertMessage_ImportAAXML_Confirm"]}: {_user.Name}";

                                    int response = await ShowDialogAsync(message, new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

                                    if (response == ShowDialog.Type.Button.Primary)
                                    {
                                        bool allStored = true;
                                        foreach (Pfm pfm in importAA.PfmList)
                                        {
                                            pfm.AccountID = _user.Id;
                                            allStored &= PfmInsert(pfm);
                                        }

                                        await ShowDialogAsync(LanguageManager.Instance[allStored ? "SettingsController_AlertMessage_ImportSuccess" : "SettingsController_AlertMessage_ImportFailed"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                                    }
                                }
                                break;
                        }
                    }
                }
                catch (AppException ex)
                {
                    await ShowDialogAsync(LanguageManager.Instance["SettingsController_AlertMessage_ImportFailed"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                    ProcessAppException(ex);
                }
                catch (Exception ex)
                {
                    ProcessAppException(ex);
                }
            }
            finally
            {
                _pfmDataList = GetPfmDataList(_user);
                _dateTimeRange = GetDateTimeRange(_pfmDataList);
            }
        }

        /// <summary>
        /// Writes a timestamped copy of the database to the chosen path. AppExceptions get a
        /// failure dialog as well as the snackbar.
        /// </summary>
        private async void OnExportData()
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = "Database Backup";
                dialog.Filter = $"Backup Files (*.bak)|*.bak";
                dialog.FileName = $"AAPlus_DB_Backup_{DateTime.Now:yyyyMMddHHmmss}.bak";
                dialog.DefaultExt = ".bak";

                if (dialog.ShowDialog() == true)
                {
                    await DbService.ExportDatabase(dialog.FileName);

                    await ShowDialogAsync(LanguageManager.Instance["SettingsController_AlertMessage_ExportSuccess"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                }
            }
            catch (AppException ex)
            {
                await ShowDialogAsync(LanguageManager.Instance["SettingsController_AlertMessage_ExportFailed"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        /// <summary>
        /// A No answer leaves everything unchanged. Any other answer that is not the primary button
        /// also does nothing.
        /// </summary>
        private async void OnDeleteUser(UserData currentUser)
        {
            int response = await ShowDialogAsync(LanguageManager.Instance["ProfileController_AlertMessage_AskDeleteUser"].Replace("[:EM]", currentUser.Email), new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

            if (response == ShowDialog.Type.Button.Default)
            {
                return;
            }
            else if (response == ShowDialog.Type.Button.Primary)
            {
                DeleteUser(currentUser);
            }
        }

        /// <summary>
        /// The data page's own removal delegate runs before the database delete. The page is then
        /// rebuilt from the database.
        /// </summary>
        private async void OnDeletePfm(PfmData pfmData)
        {
            int response = await ShowDialogAsync(LanguageManager.Instance["TableController_AlertMessage_AskDelete"], new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

            if (response == ShowDialog.Type.Button.Default)
            {
                return;
            }

            DeletePfmRequested?.Invoke(pfmData);

            Services.DbService.PFM.Delete(pfmData.Id);
            RefreshPage();
        }

        /// <summary>
        /// Saves an edited record straight to the database with no confirmation or page refresh.
        /// </summary>
        private async void OnUpdatePfm(PfmData pfmData)
        {
            Services.DbService.PFM.Update(new Pfm(pfmData));
        }

        private void OnUpdateBestValue(int bestValue)
        {
            UpdateBestValueTarget(bestValue);
        }

        /// <summary>
        /// Setting a best value by hand marks it as a Target. UpdateBestValueMeasure keeps the
        /// existing type.
        /// </summary>
        private async void UpdateBestValueTarget(int bestValue)
        {
            int response = await ShowDialogAsync(LanguageManager.Instance["TrafficLightsController_AlertMessage_AskBestValue"].Replace("[:VB]", bestValue.ToString()), new string[] { LanguageManager.Instance["Dialog_Yes"] }, "", LanguageManager.Instance["Dialog_No"], false);

            if (response == ShowDialog.Type.Button.Default)
            {
                return;
            }

            _user.BestValue = bestValue;
            _user.BestValueType = BestValue.Type.Target;

            await UpdateBestValueAsync(_user);
            RefreshPage();
        }

        private async Task UpdateBestValueMeasure(int bestValue)
        {
            _user.BestValue = bestValue;

            await UpdateBestValueAsync(_user);
            RefreshPage();
        }

        /// <summary>
        /// The new value is written to the meter and read back. The profile is saved to the
        /// database only when the meter echoes the same number. On a mismatch or an AppException,
        /// _user is reloaded from the database, which undoes the in-memory change.
        /// </summary>
        private async Task UpdateBestValueAsync(UserData currentUser)
        {
            try
            {
                PF200Parsing pf200Parsing = new PF200Parsing();
                await _pf200.SendCommandAsync(Write.BestValue(currentUser.BestValue));
                Command command = await _pf200.SendCommandAsync(Read.BestValue);

                int bestValue = pf200Parsing.GetBestValue(command);

                if (bestValue == currentUser.BestValue)
                {
                    await ShowDialogAsync(LanguageManager.Instance["TrafficLightsController_AlertMessage_AskBestValueDone"].Replace("[:BV]", currentUser.BestValue.ToString()), Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                    Services.DbService.Profile.Update(new Profile(currentUser));
                }
                else
                {
                    await ShowDialogAsync(LanguageManager.Instance["TrafficLightsController_AlertMessage_AskBestValueFailed"], Array.Empty<string>(), "", LanguageManager.Instance["Dialog_OK"], false);
                    _user = new UserData(Services.DbService.Profile.GetById(_user.Id));
                }
            }
            catch (AppException ex)
            {
                _user = new UserData(Services.DbService.Profile.GetById(_user.Id));
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }
        }

        /// <summary>
        /// Without a range, every record with a parseable MeasureDate is returned. With a range,
        /// records must also fall within From and To inclusive and match the time period.
        /// </summary>
        public static List<PfmData> GetPfmDataList(UserData currentUser, DateTimeRangeData? dateTimeRangeData = null)
        {
            List<Pfm> records = dateTimeRangeData == null
                ? Services.DbService.PFM.GetByAccountId(currentUser.Id)?.Where(p => DateTime.TryParse(p.MeasureDate, out _)).ToList() ?? new List<Pfm>()
                : Services.DbService.PFM.GetByAccountId(currentUser.Id)?.
                    Where(pfm =>
                    {
                        if (DateTime.TryParse(pfm.MeasureDate, out DateTime measureDateParsed))
                        {
                            // These are lifted nullable comparisons, so a range with a null From
                            // or To matches no records.
                            if (measureDateParsed >= dateTimeRangeData.From && measureDateParsed <= dateTimeRangeData.To)
                            {
                                // AM means hours 0 to 11 and PM means hours 12 to 23. For example,
                                // 11:59 is AM and 12:00 is PM.
                                if (dateTimeRangeData.TimePeriod == TimePeriod.Type.FullDay ||
                                    (dateTimeRangeData.TimePeriod == TimePeriod.Type.AM && measureDateParsed.Hour < 12) ||
                                    (dateTimeRangeData.TimePeriod == TimePeriod.Type.PM && measureDateParsed.Hour >= 12))
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                    }
                )?.ToList() ?? new List<Pfm>();

            return PfmData.FromPFMList(records);
        }

        /// <summary>
        /// The range spans from the earliest to the latest measurement with FullDay and All
        /// presets. An empty list gives a zero-length range at the current time.
        /// </summary>
        public static DateTimeRangeData GetDateTimeRange(List<PfmData> pfmDataList)
        {
            return new DateTimeRangeData()
            {
                From = pfmDataList.Count == 0 ? DateTime.Now : pfmDataList.Min(pfmData => pfmData.MeasureDateTime),
                To = pfmDataList.Count == 0 ? DateTime.Now : pfmDataList.Max(pfmData => pfmData.MeasureDateTime),
                TimePeriod = TimePeriod.Type.FullDay,
                DatePeriod = DatePeriod.Type.All,
            };
        }

        /// <summary>
        /// The statistics are built from the same filtered list that GetPfmDataList returns for
        /// this user and range.
        /// </summary>
        public static MeasurementsData GetMeasurementsData(UserData currentUser, DateTimeRangeData dateTimeRangeData)
        {
            return new MeasurementsData(GetPfmDataList(currentUser, dateTimeRangeData));
        }

        private List<UserData> GetUserList()
        {
            return Services.DbService.Profile.GetAll().ToList().Select(profile => new UserData(profile)).ToList();
        }

        /// <summary>
        /// Mutates the current thread's culture patterns, so all later short date and time
        /// formatting on this thread follows the user's settings.
        /// </summary>
        private static void SetDateTimeFormat(UserData currentUser)
        {
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern = DateFormatHelper.GetFormatString(currentUser.DateFormat, true);
            System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern = TimeFormatHelper.GetFormatString(currentUser.TimeFormat);
        }

        /// <summary>
        /// The comparison ignores case, and a null profile set counts as no duplicate.
        /// </summary>
        private bool CheckEmailDuplicate(string email)
        {
            IEnumerable<Profile> profiles = Services.DbService.Profile.GetAll();

            if (profiles == null)
            {
                return false;
            }

            return profiles.Any(p => p.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// It must run after HWnd is set. The connect and disconnect events drive the sync button
        /// and the data page's device state.
        /// </summary>
        public void InitPF200Connect()
        {
            _pf200 = new PF200Services(this.HWnd);

            _pf200.OnConnect += OnPF200Connect;
            _pf200.OnDisconnect += OnPF200Disconnect;
            _pf200.OnParsing += OnPF200Parsing;
        }

        /// <summary>
        /// Only a true status is acted on, so a failed connection attempt leaves the previous state
        /// unchanged.
        /// </summary>
        private void OnPF200Connect(bool status)
        {
            if(!status)
            {
                return;
            }

            ButtonSyncIsEnabled = true;

            _isPf200Connected = true;
            DataPageDeviceConnected?.Invoke(true);
        }

        /// <summary>
        /// Only a true status marks the meter as gone, disables sync and tells the current data
        /// page.
        /// </summary>
        private void OnPF200Disconnect(bool status)
        {
            if (!status)
            {
                return;
            }

            ButtonSyncIsEnabled = false;

            _isPf200Connected = false;
            DataPageDeviceConnected?.Invoke(false);
        }

        private void OnPF200Parsing(Command command)
        { }

        /// <summary>
        /// Returns true when the record is valid and is either stored or already present.
        /// Validation and database errors are shown in the snackbar and return false.
        /// </summary>
        private bool PfmInsert(Pfm pfm)
        {
            try
            {
                pfm.Validate();
                
                if (Services.DbService.PFM.Exists(pfm) == false)
                {
                    Services.DbService.PFM.Insert(pfm);
                }

                return true;
            }
            catch (AppException ex)
            {
                ProcessAppException(ex);
            }
            catch (Exception ex)
            {
                ProcessAppException(ex);
            }

            return false;
        }
    }
}
