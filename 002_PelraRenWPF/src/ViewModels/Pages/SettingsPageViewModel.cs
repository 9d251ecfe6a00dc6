/*
 * Fills dropdown option lists for date format, time format, units, region and sync-after-clear,
 * then preselects each one from the current user, except sync-after-clear, which comes from
 * DbConfig. Loading runs with an edit-suppression flag so that these first selections do not count
 * as changes. After loading, any property change sets IsEdited. Save copies the selections back
 * onto CurrentUser and raises OnSaveSettings. Import and export only raise events for a subscriber
 * to handle.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Config;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Models.UI;
using PelraRen.WPF.Services;
using PelraRen.WPF.Helpers;


namespace PelraRen.WPF.ViewModels.Pages;

public partial class SettingsPageViewModel : PageViewModelBase
{

    [ObservableProperty]
    private string _buttonSaveIconEnabled;

    [ObservableProperty]
    public ObservableCollection<SelectOptionModel> _dateFormatOptions;

    [ObservableProperty]
    private SelectOptionModel _dateFormatSelected;

    [ObservableProperty]
    public ObservableCollection<SelectOptionModel> _timeFormatOptions;

    [ObservableProperty]
    private SelectOptionModel _timeFormatSelected;

    [ObservableProperty]
    private Visibility _timeFormatVisibility = Visibility.Hidden;

    [ObservableProperty]
    public ObservableCollection<SelectOptionModel> _unitOptions;

    [ObservableProperty]
    private SelectOptionModel _unitSelected;

    [ObservableProperty]
    public ObservableCollection<SelectOptionModel> _regionOptions;

    [ObservableProperty]
    private SelectOptionModel _regionSelected;
    [ObservableProperty]
    public ObservableCollection<SelectOptionModel> _syncAfterClearOptions;

    [ObservableProperty]
    private SelectOptionModel _syncAfterClearSelected;

    /// <summary>
    /// Becomes true on the first property change after loading finishes. Only InitPage sets it back
    /// to false.
    /// </summary>
    [ObservableProperty]
    private bool _isEdited;

    // Flag to prevent dirty marking when loading settings
    private bool _suppressEditFlag;

    // Events
    public event Action<UserData>? OnSaveSettings;
    /// <summary>
    /// These carry no data: the subscriber does all the import or export work, and if nothing is
    /// subscribed, nothing happens.
    /// </summary>
    public event Action? OnImportData;
    public event Action? OnExportData;

    // Constructor
    public SettingsPageViewModel(UserData currentUser) : base(currentUser)
    {
        InitPage();
    }
    protected override void OnPropertyChanged(PropertyChangedEventArgs args)
    {
        base.OnPropertyChanged(args);
        // The IsEdited name check matters because InitPage sets IsEdited to false before raising
        // the suppression flag. Without the check, that change would come back through this
        // override and flip IsEdited straight back to true.
        if (_suppressEditFlag || args.PropertyName == nameof(IsEdited)) return;
        IsEdited = true;
    }
    [ObservableProperty]
    private Visibility _syncAfterClearVisibility = Visibility.Hidden;


    //Functions
    protected override void InitPage()
    {
        // Done before suppression starts, so it relies on the IsEdited name check above to stay
        // false.
        IsEdited = false;
        _suppressEditFlag = true;
        InitIcons();
        InitSettingsOptions();
        // Must follow InitSettingsOptions, because the selections are looked up in those
        // collections.
        InitSettings(CurrentUser);
        _suppressEditFlag = false;
    }
    private void InitIcons()
    {
        ButtonSaveIconEnabled = IconHelper.GetIcon("button_save", "enabled");
    }
    private void InitSettingsOptions()
    {
        // Init SettingsModels
        DateFormatOptions = new ObservableCollection<SelectOptionModel>()
        {
            new() {Label = DateFormatHelper.GetLabel(DateFormat.Type.SlashYMD), Value = DateFormat.Type.SlashYMD},
            new() {Label = DateFormatHelper.GetLabel(DateFormat.Type.SlashMDY), Value = DateFormat.Type.SlashMDY },
            new() {Label = DateFormatHelper.GetLabel(DateFormat.Type.DotDMY), Value = DateFormat.Type.DotDMY },
            new() {Label = DateFormatHelper.GetLabel(DateFormat.Type.DotYMD), Value = DateFormat.Type.DotYMD },
        };

        TimeFormatOptions = new ObservableCollection<SelectOptionModel>()
        {
            new() {Label = TimeFormatHelper.GetLabel(TimeFormat.Type.H24), Value = TimeFormat.Type.H24 },
            new() {Label = TimeFormatHelper.GetLabel(TimeFormat.Type.H12), Value = TimeFormat.Type.H12 },
        };

        UnitOptions = new ObservableCollection<SelectOptionModel>()
        {
            new() { Label = UnitHelper.GetUnitString(Unit.Type.Metric), Value = Unit.Type.Metric },
            new() { Label = UnitHelper.GetUnitString(Unit.Type.Imperial), Value = Unit.Type.Imperial },
        };
        // Option values are Region.Type constants, so they compare directly with the stored
        // Region.
        RegionOptions = new ObservableCollection<SelectOptionModel>(){
            new() { Label =  LanguageManager.Instance["Region_Other"], Value = Region.Type.Other },
            new() { Label =  LanguageManager.Instance["Region_USA"], Value = Region.Type.USA },
        };

        SyncAfterClearOptions = new ObservableCollection<SelectOptionModel>()
        {
            new () { Label= "Delete data after sync", Value=SyncAfterClear.Type.Clear},
            new() {Label= "Do not delete data after sync", Value=SyncAfterClear.Type.NoClear}
        };
    }

    /// <summary>
    /// Each selection is the first option whose Value equals the stored setting. If no option
    /// matches, FirstOrDefault leaves that selection null.
    /// </summary>
    private void InitSettings(UserData currentUser)
    {
        DateFormatSelected = DateFormatOptions.FirstOrDefault(Option => Option.Value == currentUser.DateFormat);
        TimeFormatSelected = TimeFormatOptions.FirstOrDefault(Option => Option.Value == currentUser.TimeFormat);
        UnitSelected = UnitOptions.FirstOrDefault(Option => Option.Value == currentUser.UnitType);
        RegionSelected = RegionOptions.FirstOrDefault(Option => Option.Value == currentUser.Region);
        // This choice is read from DbConfig rather than from the user passed in.
        SyncAfterClearSelected = SyncAfterClearOptions.FirstOrDefault(Option => Option.Value == DbConfig.SyncAfterClear);

    }

    /// <summary>
    /// Save calls this before raising OnSaveSettings, and it is public so other code can do the
    /// same copy without raising the event.
    /// </summary>
    public void UpdateCurrentUserFromSettings()
    {
        // Date format, time format, unit and region are copied back. The sync-after-clear choice
        // is not part of CurrentUser; it is stored in DbConfig when the save is confirmed.
        CurrentUser.DateFormat = DateFormatSelected.Value;
        CurrentUser.TimeFormat = TimeFormatSelected.Value;
        CurrentUser.UnitType = UnitSelected.Value;
        CurrentUser.Region = RegionSelected.Value;
    }
    // Commands
    [RelayCommand]
    private void Save()
    {
        UpdateCurrentUserFromSettings();
        // The handler receives the same CurrentUser instance that was just updated, not a copy.
        OnSaveSettings?.Invoke(CurrentUser);
    }

    [RelayCommand]
    private void ImportData()
    {
        // The command itself does no import work; it only notifies the subscriber.
        OnImportData?.Invoke();
    }

    [RelayCommand]
    private void ExportData()
    {
        OnExportData?.Invoke();
    }
}
