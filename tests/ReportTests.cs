/*
 * Generates CSV and PDF reports from reading lists and checks the results: the exact CSV text, the
 * page count of a PDF covering fourteen months, and the error codes raised for an empty list. The
 * constructor sets the invariant culture, so number and date formatting do not depend on the
 * machine. The PDF test needs a Chromium executable at Chromium/chrome.exe under the test output
 * folder and creates a link to one when it is missing.
 */
using System.Globalization;
using PdfSharp.Pdf.IO;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Services.Report;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Data page's downloads: CsvReportService and PdfReportService, the PDF rendered by this
    /// machine's Chromium through a link Chromium/chrome.exe in the test's output folder.
    /// </summary>
    public class ReportTests
    {
        private static readonly UserData User = new UserData { Name = "Ann", DateFormat = 0, TimeFormat = 1, BestValue = 450 };

        public ReportTests()
        {
            // Without this, the decimal separator in "3.10" and the date text would follow the
            // machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public async Task Csv_TwoReadings_HeaderAndRowsWithCommaNoteQuoted()
        {
            var readings = new List<PfmData>
            {
                new PfmData { Pef = 420, Fev1 = 3.1, MeasureDateTime = new DateTime(2024, 3, 1, 8, 30, 0), Note = "" },
                new PfmData { Pef = 390, Fev1 = 2.95, MeasureDateTime = new DateTime(2024, 3, 2, 20, 15, 0), Note = "tight chest, cough" },
            };
            string path = Path.Combine(Path.GetTempPath(), $"report_{Guid.NewGuid():N}.csv");

            Assert.True(await new CsvReportService().Generate(path, User, new DateTimeRangeData(), new MeasurementsData(readings), readings));

            // FEV1 is written with two decimals (3.1 becomes 3.10), an empty note leaves a
            // trailing comma, a note containing a comma is quoted, and lines end with CRLF.
            Assert.Equal(
                "Date,Time,PEF (L/min),FEV1 (L),Notes\r\n" +
                "2024/03/01,08:30,420,3.10,\r\n" +
                "2024/03/02,20:15,390,2.95,\"tight chest, cough\"\r\n",
                File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public async Task Pdf_ReadingsOverFourteenMonths_HoldsCoverChartAndTablePages()
        {
            string chrome = Path.Combine(AppContext.BaseDirectory, "Chromium", "chrome.exe");
            if (!File.Exists(chrome))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(chrome)!);
                // The link is created only when no executable is already in place, so an existing
                // one is reused.
                File.CreateSymbolicLink(chrome, "/usr/bin/chromium");
            }
            // 60 readings a week apart from January 2024 fall in three half-years and two tables;
            // a "$_" note must stay text, not pull the whole row template in and overflow a page.
            var readings = Enumerable.Range(0, 60)
                .Select(i => new PfmData { Pef = 300 + i * 3, Fev1 = 2 + i / 50.0, MeasureDateTime = new DateTime(2024, 1, 1, 8, 0, 0).AddDays(i * 7), Note = i % 9 == 0 ? "$_" : "" })
                .ToList();
            // Sixty readings a week apart run 413 days, from 1 January 2024 to 17 February 2025.
            var range = new DateTimeRangeData { From = readings[0].MeasureDateTime, To = readings[^1].MeasureDateTime };
            string path = Path.Combine(Path.GetTempPath(), $"report_{Guid.NewGuid():N}.pdf");

            Assert.True(await new PdfReportService().Generate(path, User, range, new MeasurementsData(readings), readings));

            // Cover with two PEF charts, one PEF page, two FEV1 pages, two table pages.
            using (var pdf = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly))
            {
                Assert.Equal(6, pdf.PageCount);
            }
            File.Delete(path);
        }

        [Fact]
        public async Task EmptyList_RaisesAppException()
        {
            string path = Path.Combine(Path.GetTempPath(), "empty.csv");

            // Both services raise an exception for an empty list instead of returning false, each
            // with its own Unknown code.
            var csv = await Assert.ThrowsAsync<AppException>(() => new CsvReportService().Generate(path, User, new DateTimeRangeData(), new MeasurementsData(), new List<PfmData>()));
            var pdf = await Assert.ThrowsAsync<AppException>(() => new PdfReportService().Generate(path, User, new DateTimeRangeData(), new MeasurementsData(), new List<PfmData>()));

            Assert.Equal(ErrorCode.Csv.Unknown, csv.ErrorCode);
            Assert.Equal(ErrorCode.Pdf.Unknown, pdf.ErrorCode);
        }
    }
}
