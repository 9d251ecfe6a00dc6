using System.Collections.Immutable;

namespace PelraRen.WPF.Commons;

public static class BestValue
{
    /// <summary>
    /// Defines the type of best value used in calculations.
    /// </summary>
    public static class Type
    {
        /// <summary>
        /// Stored as an int, so these two values must stay stable for rows already saved.
        /// </summary>
        public const int Measure = 0;
        public const int Target = 1;
    }
}
