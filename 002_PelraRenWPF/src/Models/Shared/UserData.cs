/*
 * Represents a user profile for the UI. The constructor copies a database Profile, replacing nulls
 * with 0 or empty strings. Computed properties derive display text, an avatar path, the age, and
 * imperial views of height and weight. The imperial properties convert through UnitHelper on each
 * get and set, so writing one of them overwrites Height or Weight.
 */
using PelraRen.WPF.DataAccess.DbModel;
using PelraRen.WPF.Helpers;

namespace PelraRen.WPF.Models.Shared
{
    public class UserData
    {
        public bool IsNew { get; set; } = false;
        public int Id { get; set; }
        public int AccountIDCloud { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public int Gender { get; set; }

        public string GenderString => GenderHelper.GetGenderString(this.Gender);

        /// <summary>
        /// Uses the fixed English gender names, not the localized ones, so the icon name is the
        /// same in every language.
        /// </summary>
        public string Avatar => IconHelper.GetIcon($"icon_user_{GenderHelper.GetGenderString(this.Gender, true)}");

        public int Age
        {
            get
            {
                if (Birth == null)
                {
                    return 0;
                }

                var today = DateTime.Today;
                // today.AddYears(-age) moves today back by the year difference, so comparing it
                // with the birth date tests whether this year's birthday is still ahead. For
                // example, a difference of 30 becomes 29 in that case.
                var age = today.Year - Birth.Value.Year;

                // 如果生日還沒到，要扣 1 歲
                if (Birth.Value.Date > today.AddYears(-age))
                {
                    age--;
                }

                return age;
            }
        }

        /// <summary>
        /// Defaults to today, which gives Age 0 for a new user; the Profile constructor may set it
        /// to null, in which case Age also returns 0.
        /// </summary>
        public DateTime? Birth { get; set; } = DateTime.Today;
        public double Height { get; set; }
        public double Weight { get; set; }

        public (int ft, double inch) HeightFtIn
        {
            get => UnitHelper.CmToFtIn(Height);
            set => Height = UnitHelper.FtInToCm(value.ft, value.inch);
        }

        public double HeightFt
        {
            get => UnitHelper.CmToFt(Height);
            set => Height = UnitHelper.FtToCm(value);
        }

        public double WeightLb
        {
            get => UnitHelper.KgToLb(Weight);
            set => Weight = UnitHelper.LbToKg(value);
        }

        public int UnitType { get; set; }
        public int DateFormat { get; set; }
        public int TimeFormat { get; set; }
        public int Region { get; set; }
        public int BestValue { get; set; }
        public int BestValueType { get; set; }

        public UserData() { }

        public UserData(Profile profile)
        {
            // Forced to false because the data comes from an existing stored Profile.
            this.IsNew = false;
            this.Id = profile.Id;
            this.AccountIDCloud = profile.AccountIDCloud ?? 0;
            this.Email = profile.Email ?? "";
            this.Name = profile.Name ?? "";
            this.Gender = profile.Gender ?? 0;
            this.Birth = profile.BirthdayDateTime;
            this.Height = profile.Height ?? 0;
            this.Weight = profile.Weight ?? 0;
            this.UnitType = profile.UnitType ?? 0;
            this.DateFormat = profile.DateFormat ?? 0;
            this.TimeFormat = profile.TimeFormat ?? 0;
            this.Region = profile.Region ?? 0;
            this.BestValue = profile.BestValue ?? 0;
            this.BestValueType = profile.BestValueType ?? 0;
        }
    }
}
