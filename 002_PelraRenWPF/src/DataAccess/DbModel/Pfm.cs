/*
 * Database model for one measurement row, whose MeasureDate string and MeasureDateTime value share
 * one backing field. The string setter parses with DateTime.TryParse and throws AppException on
 * text it cannot parse, while blank text clears the date.
 */
using PelraRen.WPF.Commons;
using PelraRen.WPF.Models.Shared;
using System;

namespace PelraRen.WPF.DataAccess.DbModel
{
    public class Pfm
    {
        private DateTime? _measureDate;

        public int Id { get; set; }
        public int AccountID { get; set; }
        public int? PefValue { get; set; }
        public double? Fev1Value { get; set; }

        public string? MeasureDate
        {
            // Fractions of a second are dropped when formatting.
            get => _measureDate?.ToString("yyyy-MM-dd HH:mm:ss");
            set
            {
                if (string.IsNullOrWhiteSpace(value)) _measureDate = null;
                else if (DateTime.TryParse(value, out var dt)) _measureDate = dt;
                else throw new AppException(ErrorCode.Pfm.MeasureDateInvalid, "MeasureDate is Null");
            }
        }
        public DateTime? MeasureDateTime
        {
            get => _measureDate;
            set => _measureDate = value;
        }
        public string? Note { get; set; }

        public Pfm() {}

        public Pfm(PfmData pfmData)
        {
            this.Id = pfmData.Id;
            this.AccountID = pfmData.AccountId;
            this.PefValue = pfmData.Pef;
            this.Fev1Value = pfmData.Fev1;
            this.MeasureDateTime = pfmData.MeasureDateTime;
            this.Note = pfmData.Note;
        }

        /// <summary>
        /// The date is the only required field. A missing date, whether cleared through either
        /// property or never set, throws MeasureDateNull.
        /// </summary>
        public void Validate()
        {
            if (!_measureDate.HasValue)
                throw new AppException(ErrorCode.Pfm.MeasureDateNull, "MeasureDate is Null");
        }
    }
}
