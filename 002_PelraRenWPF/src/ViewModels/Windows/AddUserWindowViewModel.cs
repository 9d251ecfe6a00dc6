/*
 * Collects and validates the email for a new user in a dialog. Confirm checks that the email is
 * not blank, is well formed and is not already taken according to the caller-supplied
 * CheckEmailDuplicate predicate. On success it stores the email in NewUser, sets IsConfirmed and
 * raises RequestClose. On failure it shows a localized message box, and no exception escapes the
 * command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using Wpf.Ui.Controls;
using PelraRen.WPF.Services;

namespace PelraRen.WPF.ViewModels.Windows;

public partial class AddUserWindowViewModel : ObservableObject
{
    /// <summary>
    /// Raised only after validation passes and NewUser.Email is set, so a handler can read both
    /// IsConfirmed and NewUser.
    /// </summary>
    public event Action? RequestClose;
    /// <summary>
    /// Returns true when the given email is already in use.
    /// </summary>
    public Func<string, bool> CheckEmailDuplicate { get; set; }
    /// <summary>
    /// Set only by a successful Confirm and never reset, so it stays false if the dialog closes any
    /// other way.
    /// </summary>
    public bool IsConfirmed { get; private set; } = false;

    [ObservableProperty]
    private string _profileEmail;

    private UserData _user;
    public UserData NewUser
    {
        get => _user;
        private set => _user = value;
    }

    public AddUserWindowViewModel()
    {
        // Confirm fills in only Email; the other UserData fields keep the values its constructor
        // gives them.
        NewUser = new UserData();
    }

    [RelayCommand]
    private void Confirm()
    {
        // The checks run in order: blank, then format, then duplicate. For example, "  " is
        // reported as empty rather than invalid, and the duplicate lookup runs only on well-formed
        // addresses.
        try
        {
            if (string.IsNullOrWhiteSpace(ProfileEmail))
                throw new AppException(ErrorCode.Profile.EmailNull, "Email Null", null);

            if (!ValidationHelper.IsValidEmail(ProfileEmail))
                throw new AppException(ErrorCode.Profile.EmailInvalid, "Email invalid", null);

            // CheckEmailDuplicate must be set before Confirm runs; if it is null, or the lookup
            // fails, the error is shown in a message box below.
            if (CheckEmailDuplicate.Invoke(ProfileEmail))
                throw new AppException(ErrorCode.Profile.EmailDuplicate, "Email Duplicate", null);

            // Set before RequestClose so that close handlers already see the confirmed state.
            IsConfirmed = true;
            NewUser.Email = ProfileEmail;
            RequestClose?.Invoke();
        }
        catch (AppException ex)
        {
            // An AppException with any other code matches no case, so no message is shown for it.
            switch (ex.ErrorCode)
            {
                case ErrorCode.Profile.EmailNull:
                    // Email is Null;
                    // Not awaited, so Confirm returns while the message box is still open.
                    new MessageBox()
                    {
                        Title = "Error",
                        Content = LanguageManager.Instance["CreateUserController_AlertMessage_EmptyEmail"],
                        ShowTitle = true,
                        CloseButtonText = "Close",
                    }.ShowDialogAsync();
                    break;
                case ErrorCode.Profile.EmailInvalid:
                    // Email IsInvalid
                    new MessageBox()
                    {
                        Title = "Error",
                        Content = LanguageManager.Instance["CreateUserController_AlertMessage_InvalidEmail"],
                        ShowTitle = true,
                        CloseButtonText = "Close",
                    }.ShowDialogAsync();
                    break;
                case ErrorCode.Profile.EmailDuplicate:
                    // Email Is Duplicate
                    new MessageBox()
                    {
                        Title = "Error",
                        Content = LanguageManager.Instance["CreateUserController_AlertMessage_ExistEmail"],
                        ShowTitle = true,
                        CloseButtonText = "Close",
                    }.ShowDialogAsync();
                    break;
            }
        }
        catch (Exception ex)
        {
            // Shows the raw exception message rather than a localized string.
            new MessageBox() { Title = "Error", Content = ex.Message, ShowTitle = true, CloseButtonText = "Close" }.ShowDialogAsync();
        }
    }
}
