/*
 * Backs a profile page that loads the current user into bindable fields, checks the typed height
 * when the field loses focus and copies the fields back into that user on save. Add and switch
 * open modal dialogs, while save, add, switch and delete raise events that hand the affected user
 * to whoever subscribes. Every property change after initialization sets IsEdited, except while
 * InitPage fills the fields with the suppress flag on. Height is kept twice: as editable text and
 * as parsed values in centimetres or feet and inches. The user's unit type decides which of them
 * is read and written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Models.UI;
using PelraRen.WPF.ViewModels.Windows;
using PelraRen.WPF.Views.Windows;
using System.Globalization;
using System.Windows;

namespace PelraRen.WPF.ViewModels.Pages
{
    public partial class ProfilePageViewModel : PageViewModelBase
    {
        #region Icon 欄位
        [ObservableProperty] private string _buttonAddIconEnabled;
        [ObservableProperty] private string _buttonDeleteProfileIconEnabled;
        [ObservableProperty] private string _buttonSaveIconEnabled;
        [ObservableProperty] private string _buttonEditProfileIconEnabled;
        #endregion

        #region 個人資料欄位
        [ObservableProperty] private string _profileEmail;
        [ObservableProperty] private string _profileName;
        [ObservableProperty] public ObservableCollection<SelectOptionModel> _profileGenderOptions;
        [ObservableProperty] private SelectOptionModel _profileGenderSelected;
        [ObservableProperty] private DateTime? _profileBirth;
        /// <summary>
        /// Editable height text; its format depends on the unit, for example "172.5" for metric or
        /// "5'10\"" for imperial.
        /// </summary>
        [ObservableProperty] private string _profileHeight;
        /// <summary>
        /// Parsed metric height, updated from the text only when a save parses it.
        /// </summary>
        [ObservableProperty] private double _profileHeightCm;
        /// <summary>
        /// ft is whole feet and inch is inches; inches are shown rounded to a whole number.
        /// </summary>
        [ObservableProperty] private (int ft, double inch) _profileHeightFtIn;
        /// <summary>
        /// Holds kilograms or pounds depending on the user's unit type, both when loading and when
        /// saving.
        /// </summary>
        [ObservableProperty] private double _profileWeight;
        [ObservableProperty] private string _heightUnit;
        [ObservableProperty] private string _weightUnit;
        #endregion

        #region 可見性欄位
        [ObservableProperty] private Visibility _addUserButtonVisibility = Visibility.Hidden;
        [ObservableProperty] private Visibility _switchUserButtonVisibility = Visibility.Hidden;
        [ObservableProperty] private Visibility _deleteUserButtonVisibility = Visibility.Hidden;
        [ObservableProperty] private Visibility _profileInformationVisibility = Visibility.Hidden;
        #endregion

        #region 編輯狀態欄位
        /// <summary>
        /// While true, OnPropertyChanged leaves IsEdited alone so loading values does not count as
        /// an edit.
        /// </summary>
        private bool _suppressEditFlag = false;
        [ObservableProperty] private bool _isEdited;
        #endregion

        #region Action
        /// <summary>
        /// Each event is raised with CurrentUser after its command finishes; the null-conditional
        /// call makes having no subscriber harmless.
        /// </summary>
        public event Action<UserData> OnSwitchUser;
        public event Action<UserData> OnAddUser;
        public event Action<UserData> OnSaveProfile;
        public event Action<UserData> OnDeleteUser;
        #endregion

        #region Function
        /// <summary>
        /// Takes an email and returns a bool; it is handed unchanged to the add-user dialog.
        /// </summary>
        public Func<string, bool> CheckEmailDuplicate { get; set; }
        #endregion

        /// <summary>
        /// 個人頁面建構子
        /// </summary>
        /// <param name="currentUser">目前使用者</param>
        /// <param name="userList">使用者清單</param>
        public ProfilePageViewModel(UserData currentUser, List<UserData> userList) : base(currentUser, userList)
        {
            InitPage();
        }
        /// <summary>
        /// 初始化畫面與資料，並根據使用者狀態決定編輯與顯示權限
        /// </summary>
        protected override void InitPage()
        {
            // 新建使用者預設啟動編輯模式
            IsEdited = CurrentUser.IsNew;
            // Set after IsEdited so the loading steps below do not mark the page edited; the
            // IsEdited assignment itself is ignored by OnPropertyChanged anyway.
            _suppressEditFlag = true;

            // 初始化 UI 元件
            InitIcons();            // 初始化圖示
            InitProfileOptions();   // 初始化下拉選單
            InitProfile(CurrentUser); // 設定欄位內容

            // 依據使用者狀態控制按鈕與個人資料區顯示
            AddUserButtonVisibility = CurrentUser.IsNew ? Visibility.Hidden : Visibility.Visible;
            SwitchUserButtonVisibility = CurrentUser.IsNew ? Visibility.Hidden : Visibility.Visible;
            DeleteUserButtonVisibility = CurrentUser.Email != null ? Visibility.Visible : Visibility.Hidden;
            ProfileInformationVisibility = CurrentUser.Email != null ? Visibility.Visible : Visibility.Hidden;

            // Turned back off so later changes by the user set IsEdited.
            _suppressEditFlag = false;
        }

        /// <summary>
        /// 初始化頁面所需圖示
        /// </summary>
        private void InitIcons()
        {
            ButtonAddIconEnabled = IconHelper.GetIcon("button_add", "enabled");
            ButtonDeleteProfileIconEnabled = IconHelper.GetIcon("button_delete_prolife", "enabled");
            ButtonSaveIconEnabled = IconHelper.GetIcon("button_save", "enabled");
            ButtonEditProfileIconEnabled = IconHelper.GetIcon("button_edit_prolife", "enabled");
        }

        /// <summary>
        /// 初始化性別選單選項
        /// </summary>
        private void InitProfileOptions()
        {
            ProfileGenderOptions = new ObservableCollection<SelectOptionModel>
            {
                new SelectOptionModel
                {
                    Label = GenderHelper.GetGenderString(Gender.Type.Male, false),
                    Value = Gender.Type.Male
                },
                new SelectOptionModel
                {
                    Label = GenderHelper.GetGenderString(Gender.Type.Female, false),
                    Value = Gender.Type.Female
                },
                new SelectOptionModel
                {
                    Label = GenderHelper.GetGenderString(Gender.Type.Other, false),
                    Value = Gender.Type.Other
                }
            };
        }

        /// <summary>
        /// 根據指定的使用者資料初始化畫面顯示內容
        /// </summary>
        private void InitProfile(UserData user)
        {
            ProfileEmail = user.Email;
            ProfileName = user.Name;
            // Selection is matched against CurrentUser's gender rather than the parameter; when no
            // option matches, the selection becomes null.
            ProfileGenderSelected = ProfileGenderOptions.FirstOrDefault(Option => Option.Value == (CurrentUser.Gender));
            ProfileBirth = user.Birth;
            ProfileHeightCm = user.Height;
            ProfileHeightFtIn = user.HeightFtIn;
            // The "0" inch format rounds, so (5, 10.4) shows as 5'10" and (5, 10.6) as 5'11".
            ProfileHeight = user.UnitType switch
            {
                Unit.Type.Metric => $"{ProfileHeightCm:0.0}",
                Unit.Type.Imperial => $"{ProfileHeightFtIn.ft}'{ProfileHeightFtIn.inch:0}\"",
            };
            ProfileWeight = user.UnitType switch
            {
                Unit.Type.Metric => user.Weight,
                Unit.Type.Imperial => user.WeightLb,
            };
            HeightUnit = UnitHelper.GetUnitStringHeight(user.UnitType);
            WeightUnit = UnitHelper.GetUnitStringWeight(user.UnitType);
        }

        /// <summary>
        /// 當身高欄位失去焦點時，檢查格式並進行驗證或還原
        /// </summary>
        public void OnProfileHeightLostFocus()
        {
            ProfileHeightLostFocus(CurrentUser);
        }

        /// <summary>
        /// 當體重欄位失去焦點時，檢查格式並進行驗證或還原
        /// </summary>
        public void OnProfileWeightLostFocus()
        {
            ProfileWeightLostFocus(CurrentUser);
        }

        /// <summary>
        /// 處理身高欄位失去焦點時的格式驗證，並依單位（公制或英制）重新顯示格式化結果
        /// 若輸入格式錯誤則還原為原始值
        /// </summary>
        /// <param name="user">目前使用者資料，用於顯示原始單位格式與資料</param>
        private void ProfileHeightLostFocus(UserData user)
        {
            // 英制單位格式驗證（例如：5'10"）
            if (user.UnitType == Unit.Type.Imperial)
            {
                // Accepts only whole feet and whole inches with no spaces, as in 5'10"; inputs
                // such as 5' 10" or 5'10.5" fail and the text is restored from the stored feet and
                // inches.
                string pattern = "^(\\d+)'(\\d+)\\\"$";
                if (!Regex.Match(ProfileHeight, pattern).Success)
                {
                    ProfileHeight = $"{ProfileHeightFtIn.ft}'{ProfileHeightFtIn.inch:0}\"";
                }
            }
            // 公制單位格式驗證（數值格式為 0.0 公分）
            else
            {
                // Any number the current culture can parse is accepted as typed and not
                // reformatted; on failure the text is reset from user.Height, e.g. 172.46 becomes
                // "172.5".
                if (!double.TryParse(ProfileHeight, NumberStyles.Any, CultureInfo.CurrentCulture, out _))
                {
                    ProfileHeight = user.Height.ToString("0.0");
                }
            }
        }

        /// <summary>
        /// 處理體重欄位失去焦點時的格式驗證（目前未實作）
        /// </summary>
        /// <param name="user">目前使用者資料</param>
        private void ProfileWeightLostFocus(UserData user)
        {
        }

        /// <summary>
        /// 新增使用者
        /// </summary>
        [RelayCommand]
        private void AddUser()
        {
            AddUserWindowViewModel addUserWindowViewModel = new AddUserWindowViewModel();
            // The dialog gets the same duplicate check so it can test an email against existing
            // users.
            addUserWindowViewModel.CheckEmailDuplicate = CheckEmailDuplicate;
            AddUserWindow addUserWindow = new AddUserWindow(addUserWindowViewModel);
            // ShowDialog blocks until the window closes, so IsConfirmed is final when read below.
            addUserWindow.ShowDialog();

            if (!addUserWindowViewModel.IsConfirmed)
                return;

            // Marking the user new means a page initialized with it starts in edit mode with the
            // add and switch buttons hidden.
            CurrentUser = addUserWindowViewModel.NewUser;
            CurrentUser.IsNew = true;
            OnAddUser?.Invoke(CurrentUser);
        }

        /// <summary>
        /// 切換使用者
        /// </summary>
        [RelayCommand]
        private void SwitchUser()
        {
            SwitchUserWindowViewModel switchUserWindowViewModel = new SwitchUserWindowViewModel(CurrentUser, UserList);
            SwitchUserWindow switchUserWindow = new SwitchUserWindow(switchUserWindowViewModel);
            switchUserWindow.ShowDialog();

            if (!switchUserWindowViewModel.IsConfirmed)
                return;

            // Only CurrentUser is replaced here; the profile fields are not reloaded by this
            // method.
            CurrentUser = switchUserWindowViewModel.SelectedUser;
            OnSwitchUser?.Invoke(CurrentUser);
        }

        /// <summary>
        /// 根據目前 ViewModel 中的欄位資料更新 CurrentUser 物件
        /// </summary>
        public void UpdateCurrentUserFromProfile()
        {
            CurrentUser.Email = ProfileEmail;
            CurrentUser.Name = ProfileName;
            CurrentUser.Gender = ProfileGenderSelected.Value;
            CurrentUser.Birth = ProfileBirth;

            // A height that fails to parse leaves the stored height as it was, while weight and
            // the other fields are always copied.
            switch (CurrentUser.UnitType)
            {
                case Unit.Type.Metric:
                    {
                        if (double.TryParse(ProfileHeight, NumberStyles.Any, CultureInfo.CurrentCulture, out double height))
                        {
                            ProfileHeightCm = height;
                            CurrentUser.Height = ProfileHeightCm;
                        }
                        CurrentUser.Weight = ProfileWeight;
                        break;
                    }
                case Unit.Type.Imperial:
                    {
                        string pattern = "^(\\d+)'(\\d+)\\\"$";
                        Match match = Regex.Match(ProfileHeight, pattern);
                        if (match.Success)
                        {
                            // Both groups hold only digits because the regex matched, so int.Parse
                            // gets numeric text; inches go into the double half of the tuple.
                            int feet = int.Parse(match.Groups[1].Value);
                            int inches = int.Parse(match.Groups[2].Value);
                            ProfileHeightFtIn = (feet, inches);
                        }
                        CurrentUser.HeightFtIn = ProfileHeightFtIn;
                        CurrentUser.WeightLb = ProfileWeight;
                        break;
                    }
            }
        }

        /// <summary>
        /// 儲存使用者資料
        /// </summary>
        [RelayCommand]
        private void SaveUser()
        {
            // Fields are copied first so subscribers receive the user with the edited values.
            UpdateCurrentUserFromProfile();
            OnSaveProfile?.Invoke(CurrentUser);
        }

        /// <summary>
        /// 刪除使用者
        /// </summary>
        [RelayCommand]
        private async void DeleteUser()
        {
            // Raises the event with the current user and does nothing else here.
            OnDeleteUser?.Invoke(CurrentUser);
        }

        /// <summary>
        /// Runs for every generated property, so changing any field other than IsEdited, icons and
        /// visibilities included, marks the page edited.
        /// </summary>
        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // Skipping IsEdited keeps setting it below from triggering this override again.
            if (_suppressEditFlag || args.PropertyName == nameof(IsEdited))
                return;
 
            IsEdited = true;
        }
    }
}
