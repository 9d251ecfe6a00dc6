/*
 * Tests of the program's data layer: profile storage and validation, export, import and automatic
 * backup of the encrypted database, and parsing of the XML data format. Every test that uses the
 * static DbService first points it at a fresh temp database through InitDb. Those tests share one
 * non-parallel collection so that no two of them switch DbService at once. Files each test creates
 * are tracked and deleted when xUnit disposes the test class instance.
 */
using PelraRen.WPF.Commons;
using PelraRen.WPF.Config;
using PelraRen.WPF.DataAccess;
using PelraRen.WPF.DataAccess.DbModel;
using PelraRen.WPF.DataAccess.DbRepositories;
using PelraRen.WPF.Models.Shared;
using PelraRen.WPF.Services;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DbService is static, so every class that opens a database through it runs in this one
    /// collection, apart from all others.
    /// </summary>
    [CollectionDefinition("DbService", DisableParallelization = true)]
    public class DbServiceCollection { }

    /// <summary>
    /// Shared helpers. xUnit creates a new instance for every test and disposes it afterwards, so
    /// Files holds only one test's paths.
    /// </summary>
    public abstract class ProgramDataTestBase : IDisposable
    {
        protected const string Password = "test-password";
        protected readonly List<string> Files = new();

        protected string TempFile(string ext)
        {
            // A GUID in the name keeps tests from colliding with each other or with earlier runs.
            string path = Path.Combine(Path.GetTempPath(), $"programdata_{Guid.NewGuid():N}{ext}");
            Files.Add(path);
            return path;
        }

        /// <summary>
        /// DbService.Init switches the process-wide database, so the database a test ends on stays
        /// open until the next test calls InitDb.
        /// </summary>
        protected void InitDb() => DbService.Init(TempFile(".db"), Password);

        /// <summary>
        /// Only the email varies, since the tests show an email may be stored only once.
        /// </summary>
        protected static Profile NewProfile(string email) => new Profile { Name = "Ann", Email = email, Birthday = "1990-01-02" };

        protected static Pfm NewPfm(int accountId, string date, int pef) => new Pfm { AccountID = accountId, MeasureDate = date, PefValue = pef, Fev1Value = 2.5 };

        public void Dispose()
        {
            // File.Delete does not throw for a path that was never created, so unused temp names
            // are harmless.
            foreach (string file in Files) File.Delete(file);
        }
    }

    [Collection("DbService")]
    public class ProgramDataProfileTests : ProgramDataTestBase
    {
        [Fact]
        public void Profile_InsertReadUpdateDelete()
        {
            InitDb();
            int id = DbService.Profile.Insert(NewProfile("ann@example.com"));

            Profile saved = DbService.Profile.GetById(id)!;
            Assert.Equal("ann@example.com", saved.Email);
            Assert.Equal("1990-01-02", saved.Birthday);

            saved.Name = "Bea";
            Assert.True(DbService.Profile.Update(saved));
            Assert.Equal("Bea", DbService.Profile.GetById(id)!.Name);

            Assert.True(DbService.Profile.Delete(id));
            Assert.Null(DbService.Profile.GetById(id));
        }

        [Fact]
        public void Validate_ReportsFirstMissingField_NameEmailBirthday()
        {
            InitDb();
            var profile = new Profile();
            // Validation reports one missing field at a time, in the order name, email, birthday.
            // Each assertion fills in the field reported before it.
            Assert.Equal(ErrorCode.Profile.NameNull, Assert.Throws<AppException>(() => DbService.Profile.Insert(profile)).ErrorCode);
            profile.Name = "Ann";
            Assert.Equal(ErrorCode.Profile.EmailNull, Assert.Throws<AppException>(() => DbService.Profile.Insert(profile)).ErrorCode);
            profile.Email = "ann@example.com";
            Assert.Equal(ErrorCode.Profile.BirthdayNull, Assert.Throws<AppException>(() => DbService.Profile.Insert(profile)).ErrorCode);
            // None of the rejected inserts may leave a row behind.
            Assert.Empty(DbService.Profile.GetAll());
        }

        [Fact]
        public void Insert_SameEmailTwice_Throws()
        {
            InitDb();
            DbService.Profile.Insert(NewProfile("ann@example.com"));
            Assert.Throws<AppException>(() => DbService.Profile.Insert(NewProfile("ann@example.com")));
        }

        [Fact]
        public void SelectedProfileId_FallsBackToFirstProfile_WhenStoredOneIsDeleted()
        {
            InitDb();
            int first = DbService.Profile.Insert(NewProfile("a@example.com"));
            int second = DbService.Profile.Insert(NewProfile("b@example.com"));
            DbConfig.SelectedProfileId = second;

            DbService.Profile.Delete(second);

            // When the stored selection points at a deleted profile, reading SelectedProfileId is
            // expected to fall back to the first profile remaining.
            Assert.Equal(first, DbConfig.SelectedProfileId);
        }
    }

    [Collection("DbService")]
    public class ProgramDataBackupTests : ProgramDataTestBase
    {
        /// <summary>
        /// Exports a database with two profiles and three readings, and leaves DbService on it.
        /// </summary>
        private async Task<string> MakeBackup()
        {
            InitDb();
            int ann = DbService.Profile.Insert(NewProfile("a@example.com"));
            int bea = DbService.Profile.Insert(NewProfile("b@example.com"));
            DbService.PFM.Insert(NewPfm(ann, "2024-03-01 08:00:00", 400));
            DbService.PFM.Insert(NewPfm(ann, "2024-03-02 08:00:00", 410));
            DbService.PFM.Insert(NewPfm(bea, "2024-03-01 20:00:00", 380));

            string bak = TempFile(".bak");
            await DbService.ExportDatabase(bak);
            return bak;
        }

        [Fact]
        public async Task ExportThenImport_BringsProfilesAndReadings_SecondImportAddsNothing()
        {
            string bak = await MakeBackup();
            // A second InitDb moves DbService to a new empty database, so the import goes into a
            // different file from the one exported.
            InitDb();

            await ImportDbService.ImportByDb(bak, Password);
            // Importing the same backup twice must be idempotent: afterwards there are still two
            // profiles and three readings.
            await ImportDbService.ImportByDb(bak, Password);

            List<Profile> profiles = DbService.Profile.GetAll().ToList();
            Assert.Equal(new[] { "a@example.com", "b@example.com" }, profiles.Select(p => p.Email));
            Assert.Equal(2, DbService.PFM.GetByAccountId(profiles[0].Id).Count());
            Assert.Single(DbService.PFM.GetByAccountId(profiles[1].Id));
        }

        [Fact]
        public async Task Import_MatchesProfileByEmail_AndSkipsReadingsAlreadyThere()
        {
            string bak = await MakeBackup();
            InitDb();
            // This profile has the same email as the backup's first profile but a different name
            // and birthday, so the test shows that import matches profiles by email alone.
            int id = DbService.Profile.Insert(new Profile { Name = "Other", Email = "a@example.com", Birthday = "1980-05-06" });
            DbService.PFM.Insert(NewPfm(id, "2024-03-01 08:00:00", 400));

            await ImportDbService.ImportByDb(bak, Password);

            Assert.Equal(2, DbService.Profile.GetAll().Count());
            // Only the 03-02 reading of 410 is added, because the 03-01 reading of 400 is already
            // stored. The expected order puts the later reading first.
            Assert.Equal(new[] { 410, 400 }, DbService.PFM.GetByAccountId(id).Select(p => p.PefValue!.Value));
        }

        [Fact]
        public async Task Import_WrongPassword_Throws()
        {
            string bak = await MakeBackup();
            InitDb();

            await Assert.ThrowsAsync<AppException>(() => ImportDbService.ImportByDb(bak, "wrong"));
            // A wrong password must fail before anything is written to the current database.
            Assert.Empty(DbService.Profile.GetAll());
        }

        [Fact]
        public async Task AutoBackup_LeavesCopyThatOpensWithDbPassword()
        {
            InitDb();
            DbService.Profile.Insert(NewProfile("a@example.com"));
            // The backup folder is shared and may already hold files, so the new copy is found by
            // its difference from this listing.
            string[] before = Directory.Exists(PathConfig.Backup) ? Directory.GetFiles(PathConfig.Backup) : Array.Empty<string>();

            await DbService.AutoBackup();

            string copy = Assert.Single(Directory.GetFiles(PathConfig.Backup).Except(before));
            // Adding the copy to Files gets it deleted in Dispose along with the test database.
            Files.Add(copy);
            // Opening the copy with DbService.DbPassword and reading the profile through a
            // separate ProfileRepository shows the backup keeps the same password.
            using var db = new DbContext(copy, DbService.DbPassword);
            Assert.Equal("a@example.com", Assert.Single(new ProfileRepository(db).GetAll()).Email);
        }
    }

    /// <summary>
    /// Not in the DbService collection: ParseAAXml only reads a file and returns data, and this
    /// test never calls DbService.
    /// </summary>
    public class ProgramDataXmlTests : ProgramDataTestBase
    {
        [Fact]
        public void ParseAAXml_ReadsUserAndReadings_AndRejectsUnreadableFile()
        {
            string file = TempFile(".datAA3XML");
            File.WriteAllText(file, """
                <AAData>
                  <User>Ann Lee</User>
                  <Address>1 Main Street</Address>
                  <PhoneEmail>ann@example.com</PhoneEmail>
                  <Readings>
                    <Reading><Date>2024-03-05 08:30:00</Date><PEF>420</PEF><FEV1>3.15</FEV1><Note>after run</Note></Reading>
                    <Reading><Date>2024-03-05 20:00:00</Date><PEF>400</PEF></Reading>
                  </Readings>
                </AAData>
                """);

            AAXmlData data = ImportDbService.ParseAAXml(file);

            Assert.Equal("Ann Lee", data.User);
            Assert.Equal("1 Main Street", data.Address);
            Assert.Equal("ann@example.com", data.PhoneEmail);
            Assert.Equal(2, data.PfmListCount);
            Pfm first = data.PfmList[0];
            Assert.Equal("2024-03-05 08:30:00", first.MeasureDate);
            Assert.Equal(420, first.PefValue);
            Assert.Equal(3.15, first.Fev1Value);
            Assert.Equal("after run", first.Note);
            // A reading with no FEV1 element yields a null Fev1Value, not zero.
            Assert.Null(data.PfmList[1].Fev1Value);

            File.WriteAllText(file, "not xml");
            // Content that is not XML is reported as an AppException, not a raw XML exception.
            Assert.Throws<AppException>(() => ImportDbService.ParseAAXml(file));
        }
    }
}
