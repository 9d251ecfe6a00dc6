/*
 * Holds user contact fields and a list of Pfm records; PfmListCount returns 0 when the list is
 * null.
 */
using PelraRen.WPF.DataAccess.DbModel;

namespace PelraRen.WPF.Models.Shared
{
    public class AAXmlData
    {
        public string? User { get; set; }
        public string? Address { get; set; }
        public string? PhoneEmail { get; set; }

        public int PfmListCount => PfmList?.Count ?? 0;
        public List<Pfm> PfmList { get; set; } = null!;
    }
}
