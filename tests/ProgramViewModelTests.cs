/*
 * Tests the program's view models against fixed readings: the first-run unit choice, the Data
 * page's PEF zones, date window, row deletion and note edits, the Overview totals and averages,
 * the traffic-light limits, and culture-name handling. The first-run class writes through the
 * static DbService, DbConfig and IniConfig, so it uses temporary database and ini files and
 * restores the shared ini path when it is disposed. The other tests only build view models from
 * in-memory readings and fire their commands or handlers.
 */
using PelraRen.WPF.Config;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Services;
using PelraRen.WPF.ViewModels.Pages;
using PelraRen.WPF.ViewModels.Windows;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// First run through DbService and IniConfig, both static, so it shares the program data
    /// collection.
    /// </summary>
    [Collection("DbService")]
    public class ProgramViewModelFirstRunTests : IDisposable
    {
        private readonly string _db = Path.Combine(Path.GetTempPath(), $"vmtests_{Guid.NewGuid():N}.db");
        private readonly string _ini = Path.Combine(Path.GetTempPath(), $"vmtests_{Guid.NewGuid():N}.ini");
        /// <summary>
        /// Saved before any test changes it, so Dispose can put the static path back for later
        /// tests in the collection.
        /// </summary>
        private readonly string _oldIniPath = IniConfig.IniPath;

        public void Dispose()
        {
            // The path is restored before the files are deleted, so IniConfig is not left pointing
            // at a file that no longer exists.
            IniConfig.IniPath = _oldIniPath;
            File.Delete(_db);
            File.Delete(_ini);
        }

        [Fact]
        public void FirstRun_OffersBothUnits_SelectsStoredUnit_AndStoresTheChoice()
        {
            // DbService and the ini path are redirected to the temporary files before any unit or
            // initialized flag is written.
            DbService.Init(_db, "test-password");
            IniConfig.IniPath = _ini;
            // Stores imperial (1) rather than the first option, so the selection check below shows
            // the stored unit is used instead of a default.
            DbConfig.Unit = 1;
            Assert.False(IniConfig.IsInitialized);

            var viewModel = new InitializePageViewModel();
            // The handler MainWindowViewModel.SetInitializePage attaches.
            viewModel.OnInitialize += (unit) =>
            {
                DbConfig.Unit = unit;
                IniConfig.IsInitialized = true;
            };

            var manager = DeviceCommToolkit.WPF.Services.LanguageManager.LanguageManager.Instance;
            Assert.Equal(new[] { manager["SettingsController_Metric_Unit"], manager["SettingsController_Imperial_Unit"] }, viewModel.UnitOptions.Select(o => o.Label));
            Assert.Equal(new[] { 0, 1 }, viewModel.UnitOptions.Select(o => o.Value));
            // Imperial is preselected because the unit stored above is 1.
            Assert.Equal(1, viewModel.UnitSelected.Value);

            viewModel.UnitSelected = viewModel.UnitOptions[0];
            // The command raises OnInitialize with the chosen value 0, which the handler above
            // stores along with the initialized flag.
            viewModel.InitializeCommand.Execute(null);

            Assert.Equal(0, DbConfig.Unit);
            Assert.True(IniConfig.IsInitialized);
        }
    }

    public class ProgramViewModelTests
    {
        private static readonly DateTime Day = new DateTime(2024, 3, 1);

        /// <summary>
        /// Only BestValue varies between tests; the zones and limits are computed from it.
        /// </summary>
        private static UserData User(int bestValue) => new UserData { Id = 1, Name = "Ann", BestValue = bestValue };

        private static PfmData Reading(int id, DateTime at, int pef, double fev1, string note = "") =>
            new PfmData { Id = id, AccountId = 1, MeasureDateTime = at, Pef = pef, Fev1 = fev1, Note = note };

        /// <summary>
        /// Built as MainWindowViewModel's "Data" page builds it: the summary of the same readings
        /// and the range from the first to the last.
        /// </summary>
        private static DataPageViewModel DataPage(int bestValue, List<PfmData> readings)
        {
            var range = new DateTimeRangeData
            {
                From = readings.Min(p => p.MeasureDateTime),
                To = readings.Max(p => p.MeasureDateTime),
            };
            return new DataPageViewModel(User(bestValue), range, new MeasurementsData(readings), readings, false);
        }

        [Fact]
        public void DataPage_PefZones_At60And80PercentOfBest()
        {
            DataPageViewModel viewModel = DataPage(500, [Reading(1, Day.AddHours(8), 420, 3.1)]);

            // With a best value of 500, the band edges fall at 60% (300) and 80% (400), giving the
            // bands 50–300, 300–400 and 400–900.
            Assert.Equal(new double?[] { 50, 300, 300, 400, 400, 900 },
                viewModel.SectionsPef.SelectMany(s => new[] { s.Yi, s.Yj }));
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(19, 20)]
        [InlineData(44, 30)]
        public void DataPage_DateWindow_HeldBetween3And30Days_EndingAfterLastDay(int spanDays, int windowDays)
        {
            // The first reading is at 08:00 on Day and the last is at 20:00, spanDays later.
            DataPageViewModel viewModel = DataPage(500, [Reading(1, Day.AddHours(8), 420, 3.1), Reading(2, Day.AddDays(spanDays).AddHours(20), 430, 3.2)]);

            var axis = viewModel.XAxisPef[0];
            // The axis ends at midnight after the last reading's day, Day plus spanDays plus one.
            Assert.Equal((double)Day.AddDays(spanDays + 1).Ticks, axis.MaxLimit);
            // The window covers the days from the first day to that midnight, held between 3 and
            // 30: 0 gives 1 day, raised to 3; 19 gives 20; 44 gives 45, cut to 30.
            Assert.Equal((double)TimeSpan.FromDays(windowDays).Ticks, axis.MaxLimit - axis.MinLimit);
        }

        [Fact]
        public void DataPage_DeletedReading_LeavesTheTable()
        {
            PfmData first = Reading(1, Day.AddHours(8), 420, 3.1);
            PfmData second = Reading(2, Day.AddHours(20), 430, 3.2);
            DataPageViewModel viewModel = DataPage(500, [first, second]);
            // MainWindowViewModel.OnDeletePfm hands the row back through DeletePfmRequested.
            viewModel.OnDeletePfm += viewModel.DeletePfmRequested;

            viewModel.DeletePfmCommand.Execute(first);

            Assert.Equal(new[] { second }, viewModel.PfmDataCollection);
        }

        [Fact]
        public void DataPage_NoteEdit_ReachesUpdateOnlyAfterNoteBoxHadFocus()
        {
            PfmData reading = Reading(1, Day.AddHours(8), 420, 3.1, "before");
            DataPageViewModel viewModel = DataPage(500, [reading]);
            var updated = new List<PfmData>();
            viewModel.OnUpdatePfm += updated.Add;

            // DataPage.xaml.cs: NoteTextChanged on load, then NoteTextFocus and NoteTextChanged on an edit.
            viewModel.OnNoteTextChanged(reading);
            reading.Note = "after";
            viewModel.OnNoteTextFocus();
            viewModel.OnNoteTextChanged(reading);

            // Assert.Single shows that only the change made after focus reached OnUpdatePfm.
            Assert.Equal("after", Assert.Single(updated).Note);
        }

        [Fact]
        public void Overview_ShowsTotalLastReadingAndRoundedAverages()
        {
            DateTime last = Day.AddDays(1).AddHours(20);
            // The averages are 400.5 and 2.125, so the assertions below pass only if halves round
            // up rather than to even.
            List<PfmData> readings = [Reading(1, Day.AddHours(8), 400, 2.12), Reading(2, last, 401, 2.13)];
            var range = new DateTimeRangeData { From = Day, To = last };

            var viewModel = new OverviewPageViewModel(User(500), range, new MeasurementsData(readings));

            Assert.Equal(2, viewModel.MeasurementsTotal);
            Assert.Equal(last.ToShortDateString(), viewModel.MeasurementsLastDate);
            Assert.Equal(last.ToShortTimeString(), viewModel.MeasurementsLastTime);
            Assert.Equal(401, viewModel.MeasurementsAveragePEF);
            Assert.Equal(2.13, viewModel.MeasurementsAverageFEV1);
        }

        [Fact]
        public void Overview_NoReadings_LeavesLastReadingEmpty()
        {
            var viewModel = new OverviewPageViewModel(User(500), new DateTimeRangeData { From = Day, To = Day }, new MeasurementsData(new List<PfmData>()));

            Assert.Equal(0, viewModel.MeasurementsTotal);
            // With no readings there is no last reading, so its date stays null while the total
            // and the average are zero.
            Assert.Null(viewModel.MeasurementsLastDate);
            Assert.Equal(0, viewModel.MeasurementsAveragePEF);
        }

        [Fact]
        public void TrafficLight_LimitsAt80And60Percent_FollowBestValue()
        {
            var viewModel = new TrafficLightWindowViewModel(500);

            // Changing BestValue after construction must recompute both limits: 455 × 0.8 = 364
            // and 455 × 0.6 = 273.
            viewModel.BestValue = 455;

            Assert.Equal((364, 273), (viewModel.BestValue80, viewModel.BestValue60));
        }

        [Theory]
        [InlineData("de", "de", false)]
        [InlineData("de-AT", "de", false)]
        [InlineData("not a culture", "en", false)]
        [InlineData("ar-EG", "ar", true)]
        public void Culture_NormalizesToSupported_AndReadsDirection(string name, string normalized, bool rightToLeft)
        {
            // A regional name is cut to its language ("de-AT" to "de"), and a name that is not a
            // culture falls back to "en".
            Assert.Equal(normalized, CultureHelper.Normalize(name));
            Assert.Equal(rightToLeft, CultureHelper.IsRightToLeft(name));
        }
    }
}
