/*
 * Backs a page that shows a user's PEF and FEV1 measurements either as a table or as one of two
 * line charts, chosen by a chart key string. The constructor runs InitPage while _isInitialized is
 * false, so the bound date range, period selections, buttons and chart objects are filled without
 * raising any range events. After that, each change to those bound properties writes into the
 * shared DateTimeRange object and raises the matching event. Commands and note edits here only
 * raise events, and the shown table changes only when DeletePfmRequested is called.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Models.UI;
using PelraRen.WPF.ViewModels.Windows;
using PelraRen.WPF.Views.Windows;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;

namespace PelraRen.WPF.ViewModels.Pages;

public partial class DataPageViewModel : PageViewModelBase
{
    #region Observable Property

    [ObservableProperty] private string? _buttonDownloadIconEnabled;
    [ObservableProperty] private string? _buttonTrafficLightSettingsIconEnabled;
    /// <summary>
    /// Holds "ChartTable", "ChartPef" or "ChartFev1". Every icon and Visibility property below
    /// compares against these literal strings, so any other value collapses all three views.
    /// </summary>
    [ObservableProperty] private string? _currentChartKey;

    [ObservableProperty] private bool _buttonChartPefIsEnable;
    [ObservableProperty] private bool _buttonChartFev1IsEnable;
    [ObservableProperty] private bool _trafficLightSettingsButtonIsEnabled;
    [ObservableProperty] private bool _downloadReportButtonIsEnabled;
    [ObservableProperty] private bool _downloadReportFlyoutIsOpen;

    [ObservableProperty] private DateTime? _dateTimeRangeFrom;
    [ObservableProperty] private DateTime? _dateTimeRangeTo;

    [ObservableProperty] private List<SelectOptionModel> _timePeriodOptionList;
    [ObservableProperty] private SelectOptionModel _timePeriodSelect;
    [ObservableProperty] private List<SelectOptionModel> _datePeriodOptionList;
    [ObservableProperty] private SelectOptionModel _datePeriodSelect;

    /// <summary>
    /// Copied from CurrentUser in InitPage; TrafficLightSetting does not change it, only raises
    /// OnUpdateBestValue.
    /// </summary>
    [ObservableProperty] private int _bestValue;
    [ObservableProperty] private int _maximumPef;
    [ObservableProperty] private double _maximumFev1;

    /// <summary>
    /// These stay null when the measurement list is empty, because InitChartPef returns before
    /// assigning them; the same holds for the FEV1 fields.
    /// </summary>
    [ObservableProperty] private ISeries[] _seriesPef;
    [ObservableProperty] private Axis[] _xAxisPef;
    [ObservableProperty] private Axis[] _yAxisPef;
    [ObservableProperty] private RectangularSection[] _sectionsPef;

    [ObservableProperty] private ISeries[] _seriesFev1;
    [ObservableProperty] private Axis[] _xAxisFev1;
    [ObservableProperty] private Axis[] _yAxisFev1;
    [ObservableProperty] private RectangularSection[] _sectionsFev1;

    #endregion
    
    #region Relay Command

    [RelayCommand]
    private void SwitchChart(string chartKey)
    {
        CurrentChartKey = chartKey;
    }

    [RelayCommand]
    private void TrafficLightSetting()
    {
        // Create TrafficLight ViewModel
        var trafficLightWindowViewModel = new TrafficLightWindowViewModel(CurrentUser.BestValue);

        // Open TrafficLight Window
        var trafficLightWindow = new TrafficLightWindow(trafficLightWindowViewModel);
        // ShowDialog blocks until the window closes, so IsUpdateBestValue and BestValue are read
        // only after the user has finished.
        trafficLightWindow.ShowDialog();

        // If updated, Write로 쓰기
        if (!trafficLightWindowViewModel.IsUpdateBestValue) return;
        // Only the event is raised; BestValue and SectionsPef on this page are not recomputed
        // here.
        OnUpdateBestValue?.Invoke(trafficLightWindowViewModel.BestValue);
    }
    
    [RelayCommand]
    private void DownloadReport()
    {
        // The same command both opens and closes the flyout.
        DownloadReportFlyoutIsOpen = !DownloadReportFlyoutIsOpen;
    }
    
    [RelayCommand]
    private void DownloadPdf()
    {
        OnDownloadPdf?.Invoke();
    }
    
    [RelayCommand]
    private void DownloadCsv()
    {
        OnDownloadCsv?.Invoke();
    }

    #endregion

    #region Events

    public event Action<DateTimeRangeData>? OnDateTimeRangeUpdate;
    public event Action<DateTimeRangeData>? OnTimePeriodUpdate;
    public event Action<DateTimeRangeData>? OnDatePeriodUpdate;
    public event Action<PfmData>? OnUpdatePfm;
    public event Action<PfmData>? OnDeletePfm;
    public event Action<int>? OnUpdateBestValue;
    public event Action? OnDownloadPdf;
    public event Action? OnDownloadCsv;

    #endregion

    #region Public Properties

    /// <summary>
    /// Filled in InitPage as a new collection copied from PfmDataList, so removing rows here leaves
    /// PfmDataList unchanged.
    /// </summary>
    public ObservableCollection<PfmData> PfmDataCollection { get; set; }

    public string ButtonChartTableIcon => IconHelper.GetChartIcon("ChartTable", CurrentChartKey);
    public string ButtonChartPefIcon => IconHelper.GetChartIcon("ChartPef", CurrentChartKey);
    public string ButtonChartFev1Icon => IconHelper.GetChartIcon("ChartFev1", CurrentChartKey);
    public Visibility ChartTableVisibility => CurrentChartKey == "ChartTable" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ChartPefVisibility => CurrentChartKey == "ChartPef" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility ChartFev1Visibility => CurrentChartKey == "ChartFev1" ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Uses Hidden instead of Collapsed, so the button keeps its layout space on the table and FEV1
    /// views.
    /// </summary>
    public Visibility TrafficLightSettingsButtonVisibility => CurrentChartKey == "ChartPef" ? Visibility.Visible : Visibility.Hidden;
    public Visibility MaximumPefVisibility => CurrentChartKey == "ChartTable" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility BestValueVisibility => CurrentChartKey == "ChartPef" ? Visibility.Visible : Visibility.Collapsed;
    public Visibility MaximumFev1Visibility => CurrentChartKey == "ChartFev1" ? Visibility.Visible : Visibility.Collapsed;


    #endregion

    #region Private Properties

    // 초기화 중에는 false로 두어 기간 변경 이벤트를 보내지 않고,
    // 초기화가 끝나면 true로 바꿔 XAML 혹은 ViewModel에서의 변경을 이벤트로 알린다.
    private bool _isInitialized;

    private bool _noteTextReady;
    private bool _isDeviceConnected;

    #endregion

    #region Property Changed

    /// <summary>
    /// None of the derived properties has a backing field, so each one needs an explicit
    /// notification here to refresh. A new property that depends on CurrentChartKey must be added
    /// to this list.
    /// </summary>
    partial void OnCurrentChartKeyChanged(string? oldValue, string? newValue)
    {
        OnPropertyChanged(nameof(ButtonChartTableIcon));
        OnPropertyChanged(nameof(ButtonChartPefIcon));
        OnPropertyChanged(nameof(ButtonChartFev1Icon));
        OnPropertyChanged(nameof(ChartTableVisibility));
        OnPropertyChanged(nameof(ChartPefVisibility));
        OnPropertyChanged(nameof(ChartFev1Visibility));
        OnPropertyChanged(nameof(TrafficLightSettingsButtonVisibility));
        OnPropertyChanged(nameof(MaximumPefVisibility));
        OnPropertyChanged(nameof(BestValueVisibility));
        OnPropertyChanged(nameof(MaximumFev1Visibility));
    }

    /// <summary>
    /// Writes into the DateTimeRange instance held by the base class and passes that same instance
    /// on, so handlers also see every earlier field change.
    /// </summary>
    partial void OnDateTimeRangeFromChanged(DateTime? oldValue, DateTime? newValue)
    {
        if (!_isInitialized) return;

        DateTimeRange.From = newValue;
        OnDateTimeRangeUpdate?.Invoke(DateTimeRange);
    }

    partial void OnDateTimeRangeToChanged(DateTime? oldValue, DateTime? newValue)
    {
        if (!_isInitialized) return;

        DateTimeRange.To = newValue;
        OnDateTimeRangeUpdate?.Invoke(DateTimeRange);
    }

    partial void OnTimePeriodSelectChanged(SelectOptionModel? oldValue, SelectOptionModel newValue)
    {
        if (!_isInitialized) return;

        // Only TimePeriod is updated; From and To keep their earlier values.
        DateTimeRange.TimePeriod = newValue.Value;
        OnTimePeriodUpdate?.Invoke(DateTimeRange);
    }

    partial void OnDatePeriodSelectChanged(SelectOptionModel? oldValue, SelectOptionModel newValue)
    {
        if (!_isInitialized) return;

        // DatePeriod is updated in place on the shared range object, as in the time period
        // handler.
        DateTimeRange.DatePeriod = newValue.Value;
        OnDatePeriodUpdate?.Invoke(DateTimeRange);
    }

    #endregion

    #region Constructor

    public DataPageViewModel(UserData currentUser, DateTimeRangeData dateTimeRangeData, MeasurementsData measurementsData, List<PfmData> pfmDataList, bool isDeviceConnected)
    :base(currentUser, measurementsData, dateTimeRangeData, pfmDataList)
    {
        // Set false before InitPage so the many assignments inside it do not raise range events.
        // If InitPage throws, the flag never becomes true and no range events are sent.
        _isInitialized = false;
        
        _isDeviceConnected = isDeviceConnected;

        // Init DataPage
        InitPage();

        _isInitialized = true;
    }

    #endregion

    #region Init Methods

    /// <summary>
    /// DataPage 초기화
    /// <example>
    /// 아이콘, 버튼 상태, 데이터 테이블, 기간 설정, PEF/FEV1 차트를 초기화합니다.
    /// </example> 
    /// </summary>
    protected override void InitPage()
    {
        // Reset here so that note changes arriving before the first OnNoteTextFocus call are
        // dropped instead of being sent as updates.
        _noteTextReady = false;

        CurrentChartKey = "ChartTable";
        
        ButtonTrafficLightSettingsIconEnabled = IconHelper.GetIcon("button_traffic_light_settings", "enabled");
        ButtonDownloadIconEnabled = IconHelper.GetIcon("button_download", "enabled");

        // These buttons are only switched on here; with an empty list they keep their default
        // false.
        if (PfmDataList is { Count: > 0 })
        {
            ButtonChartPefIsEnable = true;
            ButtonChartFev1IsEnable = true;
            DownloadReportButtonIsEnabled = true;
        }

        PfmDataCollection = new ObservableCollection<PfmData>(PfmDataList);
        
        BestValue = CurrentUser.BestValue;
        MaximumPef = Measurements.MaximumPef;
        MaximumFev1 = Measurements.MaximumFev1;
        
        // Runs while _isInitialized is still false in the constructor path, so its assignments
        // send no update events.
        InitTimeRange(DateTimeRange);
        
        InitChartPef(CurrentUser, PfmDataList);
        InitChartFev1(PfmDataList);

        TrafficLightSettingsButtonIsEnabled = _isDeviceConnected;
    }

    /// <summary>
    /// DateTimeRange 을 초기화 하는 메서드입니다.
    /// </summary>
    /// <param name="dateTimeRange"></param>
    private void InitTimeRange(DateTimeRangeData dateTimeRange)
    {
        // DateTimeRangeModel turns the shared range data into the values and option lists that the
        // date and period pickers bind to.
        var dateTimeRangeModel = new DateTimeRangeModel(dateTimeRange);
        
        DateTimeRangeFrom = dateTimeRangeModel.From;
        DateTimeRangeTo = dateTimeRangeModel.To;

        TimePeriodOptionList = dateTimeRangeModel.TimePeriodOptionList;
        TimePeriodSelect = dateTimeRangeModel.TimePeriodSelect;

        DatePeriodOptionList = dateTimeRangeModel.DatePeriodOptionList;
        DatePeriodSelect = dateTimeRangeModel.DatePeriodSelect;
    }

    #endregion
    
    #region Init ChartPef

    private void InitChartPef(UserData currentUser, List<PfmData> pfmDataList)
    {
        // GetDateRange calls First and Last, so this guard keeps it off an empty list; the series,
        // axes and sections then stay unset.
        if (!pfmDataList.Any()) return;

        // Sorting makes First and Last the earliest and latest readings, and makes the line
        // connect the points in time order.
        var sortedData = pfmDataList.OrderBy(x => x.MeasureDateTime).ToList();

        // Calculate the range of dates
        var (minDate, maxDate) = GetDateRange(sortedData);

        // Create the line series
        SeriesPef =
        [
            GetLineSeries(sortedData, SKColors.DeepSkyBlue, data => data.Pef, "PEF"),
        ];

        // Create and configure the X-axis
        XAxisPef =
        [
            GetXAxis(minDate, maxDate)
        ];

        // Y axis 설정
        YAxisPef = [GetYAxis(50, 900)];

        // 색상 섹션 추가 ( best value 에 따라서 섹션 전환 됨 )
        var bestValue = currentUser.BestValue;

        // An alpha of 100 out of 255 keeps the bands translucent, so grid lines and the PEF line
        // show through.
        const byte sectionAlpha = 100;
        var redColor = new SKColor(255, 160, 160, sectionAlpha);
        var yellowColor = new SKColor(255, 230, 150, sectionAlpha);
        var greenColor = new SKColor(150, 230, 220, sectionAlpha);
        
        // Example: a best value of 500 gives 400 and 300, so red covers 50–300, yellow 300–400 and
        // green 400–900. The int cast truncates, so 333 gives 266 and 199.
        var upperThreshold = (int)(bestValue * 0.8);
        var lowerThreshold = (int)(bestValue * 0.6);
        
        // The three bands meet at the thresholds and together cover the fixed 50–900 Y axis.
        SectionsPef =
        [
            GetSection(50, lowerThreshold, redColor),
            GetSection(lowerThreshold, upperThreshold, yellowColor),
            GetSection(upperThreshold, 900, greenColor)
        ];
    }

    #endregion

    #region Init ChartFev1

    private void InitChartFev1(List<PfmData> pfmDataList)
    {
        // Same empty-list guard as the PEF chart; without it GetDateRange would fail on First.
        if (!pfmDataList.Any()) return;

        var sortedData = pfmDataList
            .OrderBy(x => x.MeasureDateTime)
            .ToList();
        // Both charts use the same date window, so switching between them keeps the X axis
        // aligned.
        var (minDate, maxDate) = GetDateRange(sortedData);

        SeriesFev1 =
        [
            GetLineSeries(sortedData, SKColors.Orange, data => data.Fev1, "FEV1"),
        ];

        // X axis 설정
        XAxisFev1 = [GetXAxis(minDate, maxDate)];

        // Y axis 설정
        YAxisFev1 = [GetYAxis(0, 10)];

        // FEV1 차트에는 색상 섹션 없음
        SectionsFev1 = [];
    }

    #endregion
    
    #region ChartPef & ChartFev1 Methods
    
    /// <summary>
    /// 정렬된 데이터로부터 차트에 표시할 날짜 범위를 구하는 메서드입니다.
    /// <example>
    /// 첫째. 첫 데이터의 날짜를 최소 날짜로 구하기<br/>
    /// 둘째. 마지막 데이터의 다음 날을 최대 날짜로 구하기<br/>
    /// 셋째. 범위가 30일보다 길면 30일로, 3일보다 짧으면 3일로 맞추기<br/>
    /// </example>
    /// </summary>
    /// <param name="sortedData"></param>
    /// <returns></returns>
    private (DateTime, DateTime) GetDateRange(List<PfmData> sortedData)
    {
        // Relies on sortedData being non-empty and ascending; both callers sort and check Any
        // first.
        var minDateTime = sortedData.First().MeasureDateTime;
        var maxDateTime = sortedData.Last().MeasureDateTime;

        // Adding one day makes the last measurement's whole day visible, since points are plotted
        // at midnight of their date.
        var maxDate = maxDateTime.Date.AddDays(1);
        var minDate = minDateTime.Date;

        // Keep the date range between 3 and 30 days
        
        var dateRange = maxDate - minDate;
        
        // Example: readings spread over 45 days give a window of the last 30 days before maxDate,
        // and earlier points fall left of the axis minimum. Readings on a single day span 1 day,
        // so minDate moves back to maxDate minus 3 days, leaving two empty days before them.
        if (dateRange.TotalDays > 30)
        {
            minDate = maxDate.AddDays(-30);
        }
        else if (dateRange.TotalDays < 3)
        {
            minDate = maxDate.AddDays(-3);
        }

        return (minDate, maxDate);
    }

    /// <summary>
    /// Pef or Fev1 그래프를 그리는 LineSeries Return하는 매서드
    /// 들어온 data와 valueSelector를 통해 그래프 세팅
    /// </summary>
    /// <param name="lineData"></param>
    /// <param name="color"></param>
    /// <param name="valueSelector"></param>
    /// <param name="unit"></param>
    /// <returns></returns>
    private LineSeries<PfmData> GetLineSeries(
        List<PfmData> lineData,
        SKColor color,
        Func<PfmData, double> valueSelector,
        string unit)
    {
        // Create the line series
        var lineSeries = new LineSeries<PfmData>
        {
            Values = lineData,
            GeometrySize = 8, // Size of the circle markers
            Fill = null, // Removes area under the line
            Stroke = new SolidColorPaint(color, 3) // Set the color of the series
        };

        // Set the mapping of the series points
        lineSeries.Mapping = (data, index) =>
        {
            // Using only the date puts every reading of one day on the same X tick value, lined up
            // with the one-day axis steps, so several readings on one day stack vertically.
            var date = data.MeasureDateTime.Date;
            return new Coordinate(date.Ticks, valueSelector(data));
        };

        // Set tooltips
        lineSeries.XToolTipLabelFormatter = point => point.Model!.MeasureDateTime.ToString("g");
        // The X tooltip shows the full measurement time even though the point is placed at
        // midnight. The Y tooltip keeps at most two decimals.
        lineSeries.YToolTipLabelFormatter = point => $"{unit} {point.Coordinate.PrimaryValue:0.##}";

        return lineSeries;
    }

    /// <summary>
    /// 날짜 범위에 따라 X축 그리기
    /// </summary>
    /// <param name="minDate"></param>
    /// <param name="maxDate"></param>
    /// <param name="textSize"></param>
    /// <returns></returns>
    private Axis GetXAxis(DateTime minDate, DateTime maxDate, int textSize = 16)
    {
        // The labeler captures dateRange. Above 15 days, days at odd offsets from minDate get an
        // empty label; in a 30-day range, offsets 0, 2 and 4 are labelled and 1 and 3 are blank.
        var dateRange = maxDate - minDate;

        // MinStep of one day with ForceStepToMin gives one separator per day, and MinLimit and
        // MaxLimit pin the view to the GetDateRange window.
        return new Axis
        {
            Labeler = value =>
            {
                // Convert from ticks to DateTime
                if (value < DateTime.MinValue.Ticks || value > DateTime.MaxValue.Ticks)
                    return "Invalid";
                // The range check above is needed because the DateTime constructor throws for tick
                // values outside MinValue to MaxValue.
                var dateTimeValue = new DateTime((long)value);

                // Calculate the difference in days from the minDate
                var daysFromStart = (dateTimeValue.Date - minDate.Date).TotalDays;

                // Display a label only every 2 days
                if (dateRange.TotalDays > 15 && (int)Math.Round(daysFromStart) % 2 != 0)
                    return string.Empty;

                // Format the date
                return dateTimeValue.ToShortDateString();
            },

            UnitWidth = TimeSpan.FromDays(1).Ticks, // Set the unit width as one day in ticks
            MinStep = TimeSpan.FromDays(1).Ticks, // Set minimum step as one day to avoid more labels
            ForceStepToMin = true, // Force the step to be the minimum step
            LabelsRotation = -35,
            Padding = new Padding(0, 10, 0, 0),
            ShowSeparatorLines = true,
            SeparatorsPaint = new SolidColorPaint(SKColors.LightGray) { StrokeThickness = 1 },
            TextSize = textSize,
            MinLimit = minDate.Ticks,
            MaxLimit = maxDate.Ticks
        };
    }

    /// <summary>
    /// Y axis 그리기.
    /// </summary>
    /// <param name="minLimit"></param>
    /// <param name="maxLimit"></param>
    /// <param name="textSize"></param>
    /// <returns></returns>
    private Axis GetYAxis(int minLimit, int maxLimit, int textSize = 20)
    {
        // Limits are fixed, not taken from the data: 50–900 for PEF and 0–10 for FEV1. Values
        // outside them fall outside the visible range.
        return new Axis
        {
            MinLimit = minLimit,
            MaxLimit = maxLimit,
            Position = AxisPosition.Start,
            SeparatorsPaint = new SolidColorPaint(SKColors.LightGray) { StrokeThickness = 1 },
            TextSize = textSize
        };
    }

    /// <summary>
    /// Best Value에 따라 Sections 색상 결정해주는 메서드
    /// </summary>
    /// <param name="yi"></param>
    /// <param name="yj"></param>
    /// <param name="color"></param>
    /// <returns></returns>
    private RectangularSection GetSection(int yi, int yj, SKColor color)
    {
        // Only Yi and Yj are set, so each band spans the whole width of the X axis.
        return new RectangularSection
        {
            Yi = yi,
            Yj = yj,
            Fill = new SolidColorPaint(color)
        };
    }

    #endregion

    #region Delete Method
    
    [RelayCommand]
    private void DeletePfm(PfmData pfmData)
    {
        // The command parameter comes from the bound row, so a null item raises no event.
        if (pfmData != null)
        {
            // Nothing is removed here; PfmDataCollection changes only when DeletePfmRequested is
            // called afterwards.
            OnDeletePfm?.Invoke(pfmData);
        }
    }

    /// <summary>
    /// Datapage 내부에서 DB에 Pfm data를 지우는 작업이 끝나면 이 함수 호출
    /// </summary>
    /// <param name="pfmData"></param>
    public void DeletePfmRequested(PfmData pfmData)
    {
        if (pfmData != null)
        {
            // Remove matches the item by equality and does nothing if it is not present.
            PfmDataCollection.Remove(pfmData);
        }
    }

    #endregion
    public void OnNoteTextChanged(PfmData pfmData)
    {
        // Drops changes until a note field has been focused, so text set while the page is being
        // filled is not sent as an update.
        if (!_noteTextReady) return;

        if (pfmData != null)
        {
            // update db
            OnUpdatePfm?.Invoke(pfmData);
        }
    }

    public void OnNoteTextFocus()
    {
        // Once set, this stays true until InitPage runs again.
        _noteTextReady = true;
    }
    
    public void DeviceConnected(bool isDeviceConnected)
    {
        // The stored flag is otherwise read only in InitPage. The button state is updated here as
        // well, so the change takes effect without reinitializing the page.
        _isDeviceConnected = isDeviceConnected;
        TrafficLightSettingsButtonIsEnabled = _isDeviceConnected;
    }
}
