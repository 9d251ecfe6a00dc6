/*
 * Backs a dialog that shows a user list with one entry preselected by Id. Confirm and Cancel set
 * IsConfirmed before raising RequestClose, so the owner sees the final value when it handles the
 * close.
 */
using PelraRen.WPF.Models.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;

namespace PelraRen.WPF.ViewModels.Windows;

public partial class SyncDataWindowViewModel : ObservableObject
{
    public event Action RequestClose;

    public bool IsConfirmed { get; set; }

    public SyncDataWindowViewModel(UserData selectedUser, List<UserData> userList)
    {
        UserList = new ObservableCollection<UserData>(userList);

        // If no entry shares the given Id, SelectedUser is null.
        SelectedUser = UserList.FirstOrDefault(user => user.Id == selectedUser.Id);
    }

    [RelayCommand]
    private void Confirm()
    {
        IsConfirmed = true;
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        IsConfirmed = false;
        RequestClose?.Invoke();
    }

    #region Activity ObservableProperty


    [ObservableProperty]
    private ObservableCollection<UserData> _userList;

    [ObservableProperty]
    private UserData _selectedUser;

    #endregion
}
