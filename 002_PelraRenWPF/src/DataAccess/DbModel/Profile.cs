/*
 * Database model for a user profile, built either empty or from a UserData object. The Birthday
 * string and the BirthdayDateTime value share one backing field, so setting either changes both.
 * Validate requires a name, an email and a birthday, checks them in that order, and throws on the
 * first one missing.
 */
using PelraRen.WPF.Commons;
using PelraRen.WPF.Models.Shared;
using System;
using System.IO;

namespace PelraRen.WPF.DataAccess.DbModel
{
    public class Profile
    {
        private DateTime? _birthday;

        public int Id { get; set; }
        public int? AccountIDCloud { get; set; }
        public string? Email { get; set; }
        public string? Name { get; set; }
        public int? Gender { get; set; }

        public string? Birthday
        {
            // Only the date part is formatted, so any time of day held in the field is lost when
            // the value is written back as text.
            get => _birthday?.ToString("yyyy-MM-dd");
            set
            {
                // Blank text clears the birthday. Unparsable text throws InvalidDataException
                // rather than AppException, so callers catching only AppException will not see it.
                if (string.IsNullOrWhiteSpace(value)) _birthday = null;
                else if (DateTime.TryParse(value, out var dt)) _birthday = dt;
                else throw new InvalidDataException("Birthday is not a valid date.");
            }
        }
        public DateTime? BirthdayDateTime
        {
            get => _birthday;
            set => _birthday = value;
        }
        public double? Height { get; set; }
        public double? Weight { get; set; }
        public int? UnitType { get; set; }
        public int? DateFormat { get; set; }
        public int? TimeFormat { get; set; }
        public int? Region { get; set; }
        public int? BestValue { get; set; }
        public int? BestValueType { get; set; }

        public Profile() { }
        public Profile(UserData user)
        {
            this.Id = user.Id;
            this.AccountIDCloud = user.AccountIDCloud;
            this.Email = user.Email;
            this.Name = user.Name;
            this.Gender = user.Gender;
            // This is assigned through the DateTime property, so no string parsing happens here.
            this.BirthdayDateTime = user.Birth;
            this.Height = user.Height;
            this.Weight = user.Weight;
            this.UnitType = user.UnitType;
            this.DateFormat = user.DateFormat;
            this.TimeFormat = user.TimeFormat;
            this.Region = user.Region;
            this.BestValue = user.BestValue;
            this.BestValueType = user.BestValueType;
        }

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(Name))
                throw new AppException(ErrorCode.Profile.NameNull, "Name is Null");
            if (string.IsNullOrWhiteSpace(Email))
                throw new AppException(ErrorCode.Profile.EmailNull, "Email is Null");
            if (!_birthday.HasValue)
                throw new AppException(ErrorCode.Profile.BirthdayNull, "Birthday is Null");
        }
    }
}
