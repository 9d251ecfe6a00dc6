/*
 * Extension method that tests whether two DateTime values are more than two minutes apart, in
 * either order.
 */
namespace PelraRen.WPF.Helpers
{
    public static class DateTimeHelper
    {
        public static bool IsOverTwoMinutes(this DateTime dateTime1, DateTime dateTime2)
        {
            return Math.Abs((dateTime1 - dateTime2).TotalMinutes) > 2;
        }
    }
}
