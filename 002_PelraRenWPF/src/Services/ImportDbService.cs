using Microsoft.Data.Sqlite;
using PelraRen.WPF.Commons;
using PelraRen.WPF.DataAccess;
using PelraRen.WPF.DataAccess.DbModel;
using PelraRen.WPF.DataAccess.DbRepositories;
using PelraRen.WPF.Models.Shared;
using System.Diagnostics;
using System.Globalization;
using System.Xml.Linq;

namespace PelraRen.WPF.Services
{
    /// <summary>
    /// Brings data from a .bak backup or a legacy .datAA3XML file into the open database.
    /// </summary>
    public static class ImportDbService
    {
        /// <summary>
        /// Merges a backup into the open database. Each profile is matched by email, ignoring
        /// case as the profile page does, or inserted when new; its readings move to that profile
        /// unless PfmRepository.Exists finds them there already, so a second import adds nothing.
        /// </summary>
        public static async Task ImportByDb(string file, string password)
        {
            await Task.Run(() =>
            {
                DbContext? source = null;
                try
                {
                    // DbContext checks the key, so a wrong password or a file that is no database
                    // fails here.
                    source = new DbContext(file, password);
                    var sourceProfiles = new ProfileRepository(source);
                    var sourcePfm = new PfmRepository(source);

                    foreach (Profile profile in sourceProfiles.GetAll())
                    {
                        Profile? existing = DbService.Profile.GetAll()
                            .FirstOrDefault(p => string.Equals(p.Email, profile.Email, StringComparison.OrdinalIgnoreCase));
                        int accountId = existing?.Id ?? DbService.Profile.Insert(profile);

                        foreach (Pfm pfm in sourcePfm.GetByAccountId(profile.Id))
                        {
                            pfm.AccountID = accountId;
                            if (!DbService.PFM.Exists(pfm))
                            {
                                DbService.PFM.Insert(pfm);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[ImportDbService] Import of {file} failed: {ex.Message}");
                    throw new AppException(ErrorCode.Database.Import, "Failed to import database.", ex);
                }
                finally
                {
                    if (source != null)
                    {
                        source.Dispose();
                        // The pooled handle is dropped so the backup file is not left open.
                        SqliteConnection.ClearPool(source.GetConnection());
                    }
                }
            });
        }

        /// <summary>
        /// Reads a legacy file of the form documented in README: an AAData root holding User,
        /// Address, PhoneEmail and Readings, each Reading with Date, PEF, FEV1 and Note. The
        /// readings carry no account; the caller assigns them.
        /// </summary>
        public static AAXmlData ParseAAXml(string file)
        {
            try
            {
                XElement root = XDocument.Load(file).Root!;
                if (root.Name != "AAData")
                {
                    throw new FormatException($"Unexpected root element {root.Name}.");
                }

                var data = new AAXmlData
                {
                    User = root.Element("User")?.Value,
                    Address = root.Element("Address")?.Value,
                    PhoneEmail = root.Element("PhoneEmail")?.Value,
                    PfmList = new List<Pfm>()
                };

                foreach (XElement reading in root.Element("Readings")?.Elements("Reading") ?? Enumerable.Empty<XElement>())
                {
                    string? pef = reading.Element("PEF")?.Value;
                    string? fev1 = reading.Element("FEV1")?.Value;

                    data.PfmList.Add(new Pfm
                    {
                        MeasureDateTime = DateTime.Parse(reading.Element("Date")!.Value, CultureInfo.InvariantCulture),
                        PefValue = string.IsNullOrWhiteSpace(pef) ? null : int.Parse(pef, CultureInfo.InvariantCulture),
                        Fev1Value = string.IsNullOrWhiteSpace(fev1) ? null : double.Parse(fev1, CultureInfo.InvariantCulture),
                        Note = reading.Element("Note")?.Value
                    });
                }

                return data;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[ImportDbService] Reading {file} failed: {ex.Message}");
                throw new AppException(ErrorCode.Database.Import, "Failed to read legacy XML file.", ex);
            }
        }
    }
}
