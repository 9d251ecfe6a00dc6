// The PF200 meter stand-in's state file (see pf200-protocol.md), read and written with System.Text.Json.
namespace Hid.Net.Pf200
{
    /// <summary>
    /// The meter's state as the JSON file holds it; a null clock is a clock never set.
    /// </summary>
    internal class Pf200State
    {
        public DateTime? Clock { get; set; }

        public int BestValue { get; set; }

        public List<Pf200Record> Records { get; set; } = [];
    }

    /// <summary>
    /// One reading in the meter's memory: PEF in L/min, FEV1 in litres.
    /// </summary>
    internal class Pf200Record
    {
        public DateTime Time { get; set; }

        public int Pef { get; set; }

        public double Fev1 { get; set; }
    }
}
