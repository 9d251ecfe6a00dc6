using PelraRen.WPF.Commons;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using System.IO;
using System.Text;

namespace PelraRen.WPF.Services.Report
{
    public class CsvReportService : ReportServiceBase
    {
        /// <summary>
        /// Writes one header row and one row per reading (date, time, PEF, FEV1, note) in the
        /// user's date and time formats, as the data table shows them; fields are quoted per
        /// RFC 4180.
        /// </summary>
        public override async Task<bool> Generate(string destPath, UserData currentUser, DateTimeRangeData dateTimeRangeData, MeasurementsData measurementsData, List<PfmData> pfmDataList)
        {
            try
            {
                if (pfmDataList == null || pfmDataList.Count == 0)
                {
                    throw new AppException(ErrorCode.Csv.Unknown, "No data for CSV.");
                }

                string dateFormat = DateFormatHelper.GetFormatString(currentUser.DateFormat, true);
                string timeFormat = TimeFormatHelper.GetFormatString(currentUser.TimeFormat);

                var csv = new StringBuilder();
                AppendRow(csv,
                    LanguageManager.Instance["PDFFile_List_Date"],
                    LanguageManager.Instance["PDFFile_List_Time"],
                    LanguageManager.Instance["PDFFile_List_PEF"],
                    LanguageManager.Instance["PDFFile_List_FEV1"],
                    LanguageManager.Instance["PDFFile_List_Notes"]);

                foreach (var pfmData in pfmDataList)
                {
                    AppendRow(csv,
                        pfmData.MeasureDateTime.ToString(dateFormat),
                        pfmData.MeasureDateTime.ToString(timeFormat),
                        pfmData.Pef.ToString(),
                        pfmData.Fev1.ToString("F2"),
                        pfmData.Note);
                }

                EnsureDirectoryExists(Path.GetDirectoryName(destPath));
                // The byte order mark lets spreadsheet programs read non-ASCII notes as UTF-8.
                await File.WriteAllTextAsync(destPath, csv.ToString(), new UTF8Encoding(true));
                return true;
            }
            catch (AppException)
            {
                throw;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                throw new AppException(ErrorCode.Csv.SaveFailed, "Failed to save CSV file: " + destPath, ex);
            }
            catch (Exception ex)
            {
                throw new AppException(ErrorCode.Csv.Unknown, "CSV generate error: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Appends one CRLF-ended record; a field holding a comma, quote or line break is quoted and
        /// its quotes doubled.
        /// </summary>
        private static void AppendRow(StringBuilder csv, params string?[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0) csv.Append(',');
                string field = fields[i] ?? string.Empty;
                if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
                {
                    field = "\"" + field.Replace("\"", "\"\"") + "\"";
                }
                csv.Append(field);
            }
            csv.Append("\r\n");
        }
    }
}
