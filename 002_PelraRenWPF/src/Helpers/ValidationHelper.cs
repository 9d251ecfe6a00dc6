using System.Text.RegularExpressions;

namespace PelraRen.WPF.Helpers
{
    public static class ValidationHelper
    {
        public static bool IsValidEmail(string email)
        {
            // Simple but effective regex for email validation
            return Regex.IsMatch(email ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
