/*
 * Three modes coded 0 to 2, with No as 0 and the two date-time choices as 1 and 2.
 */
using System.Collections.Immutable;

namespace PelraRen.WPF.Commons;

public static class SyncDateTime
{
    public static class Type
    {
        public const int No = 0;
        public const int SyncDateTimeClear = 1;
        public const int SyncDateTimeOnly  = 2;
    }
}
