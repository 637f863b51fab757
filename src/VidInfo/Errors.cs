using System;

namespace VidInfo
{
    public static class Errors
    {
        /// <summary>
        /// The exception's type, message and stack trace, then the same for each inner exception.
        /// </summary>
        public static string GetAllErrorDetails(Exception exception)
        {
            string details = string.Empty;
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                details += ex.GetType().ToString() + ": " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return details;
        }
    }
}
