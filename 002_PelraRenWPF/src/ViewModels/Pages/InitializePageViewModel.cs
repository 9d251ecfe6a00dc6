/*
 * Offers the choice between a metric and an imperial unit and preselects the entry that matches
 * the unit stored in DbConfig. When the Initialize command runs, it raises OnInitialize with the
 * selected option's value. Nothing here saves the choice; whatever subscribes to the event acts on
 * it.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Config;
using PelraRen.WPF.Models.UI;
using PelraRen.WPF.Services;

namespace PelraRen.WPF.ViewModels.Pages
{
    public partial class InitializePageViewModel : PageViewModelBase
    {
        public InitializePageViewModel() {
            InitPage();
        }

        // ------------------------------------------------------------------------------
        #region Initialize

        protected override void InitPage()
        {
            // Labels are read from LanguageManager once, when the list is built, so a later
            // language switch changes them only if InitPage runs again.
            UnitOptions = new ObservableCollection<SelectOptionModel>()
            {
                new SelectOptionModel() { Label = LanguageManager.Instance["SettingsController_Metric_Unit"], Value = Unit.Type.Metric },
                new SelectOptionModel() { Label = LanguageManager.Instance["SettingsController_Imperial_Unit"], Value = Unit.Type.Imperial }
            };
            // FirstOrDefault leaves UnitSelected null when DbConfig.Unit matches neither of the
            // two options.
            UnitSelected = UnitOptions.FirstOrDefault((Option) => Option.Value == DbConfig.Unit);
        }

        #endregion Initialize
        // ------------------------------------------------------------------------------
        #region Observables

        [ObservableProperty] public ObservableCollection<SelectOptionModel> _unitOptions;
        [ObservableProperty] private SelectOptionModel _unitSelected;

        #endregion Observables
        // ------------------------------------------------------------------------------
        #region Events

        public event Action<int> OnInitialize;

        #endregion Events
        // ------------------------------------------------------------------------------
        #region Commands

        [RelayCommand]
        private void Initialize()
        {
            // The selected option's Value is handed to subscribers as an int. With no subscribers,
            // the null-conditional call does nothing.
            OnInitialize?.Invoke(UnitSelected.Value);
        }
        #endregion Commands
    }
}
