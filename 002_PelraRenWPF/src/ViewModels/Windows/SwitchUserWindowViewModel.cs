/*
 * Backs a user-picker dialog. The constructor copies the list and preselects the entry whose Id
 * matches the given user, and Confirm raises RequestClose and sets IsConfirmed.
 */
using PelraRen.WPF.Models.Shared;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;

namespace PelraRen.WPF.ViewModels.Windows;

public partial class SwitchUserWindowViewModel : ObservableObject
{
    public event Action RequestClose;

    public bool IsConfirmed { get; set; }

    public SwitchUserWindowViewModel(UserData selectedUser, List<UserData> userList)
    {
        UserList = new ObservableCollection<UserData>(userList);

        // Matching by Id finds the entry even when selectedUser is a separate instance; if nothing
        // matches, SelectedUser is null.
        SelectedUser = UserList.FirstOrDefault(user => user.Id == selectedUser.Id);
    }



    [RelayCommand]
    private void Confirm()
    {
        // With nothing selected, the dialog stays open and IsConfirmed keeps its value.
        if (SelectedUser is null)
            return;

        RequestClose?.Invoke();
        IsConfirmed = true;
    }

    #region Activity ObservableProperty


    [ObservableProperty]
    private ObservableCollection<UserData> _userList;

    [ObservableProperty]
    private UserData _selectedUser;

    #endregion
}
