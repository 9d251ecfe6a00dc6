/*
 * Derives 80% and 60% thresholds from BestValue each time it changes; Program sets
 * IsUpdateBestValue and raises RequestClose.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PelraRen.WPF.ViewModels.Windows;

public partial class TrafficLightWindowViewModel : ObservableObject
{
    public event Action RequestClose;

    public bool IsUpdateBestValue { get; set; }

    public TrafficLightWindowViewModel()
    {
        BestValue = 0;
    }

    public TrafficLightWindowViewModel(int bestValue)
    {
        BestValue = bestValue;
    }

    [RelayCommand]
    private void Program()
    {
        IsUpdateBestValue = true;
        RequestClose?.Invoke();
    }

    #region Activity ObservableProperty


    [ObservableProperty]
    private int _bestValue;

    [ObservableProperty]
    private int _bestValue80;

    [ObservableProperty]
    private int _bestValue60;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so setting 0 skips it,
    /// but both thresholds already start at 0.
    /// </summary>
    partial void OnBestValueChanged(int oldValue, int newValue)
    {
        // Casting truncates, so a BestValue of 99 gives 79 and 59.
        BestValue80 = (int)(BestValue * 0.8);
        BestValue60 = (int)(BestValue * 0.6);
    }

    #endregion
}
