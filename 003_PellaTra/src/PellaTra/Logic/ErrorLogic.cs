/*
 * Builds one text from an exception's message and, when there is one, its direct inner exception's
 * message, joined by a vertical bar.
 */
using System;


namespace PellaTra.Logic
{
    internal static class ErrorLogic
    {
        #region GENERAL METHODS

        public static string GetExceptionMessage(Exception ex)
        {
            var result = ex.Message;

            if (ex.InnerException != null)
            {
                result += " | " + ex.InnerException.Message;
            }

            return result;
        }

        #endregion
    }
}
