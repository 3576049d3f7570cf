using System;
using System.Net.Mail;

namespace RALDEVEX.PWAUtility
{
    public static class Utilities
    {
        #region AddBusinessDays
        /// <summary>
        /// Moves a date by iDays working days (Monday to Friday), backwards for a negative count.
        /// Returns DateTime.MinValue where no date can be formed.
        /// </summary>
        public static DateTime AddBusinessDays(DateTime dtStart, int iDays)
        {
            try
            {
                int iStep = Math.Sign(iDays);
                DateTime dtResult = dtStart;
                for (int iLeft = Math.Abs(iDays); iLeft > 0;)
                {
                    dtResult = dtResult.AddDays(iStep);
                    if (dtResult.DayOfWeek != DayOfWeek.Saturday && dtResult.DayOfWeek != DayOfWeek.Sunday)
                    {
                        iLeft--;
                    }
                }
                return dtResult;
            }
            catch (ArgumentOutOfRangeException)
            {
                return DateTime.MinValue;
            }
        }
        #endregion

        #region SendEmail
        /// <summary>
        /// Mails an error message to Variables.ToAddress, naming its source and UPC in the subject.
        /// </summary>
        public static void SendEmail(string sMessage, string sSource, string sUPC)
        {
            SendAlertEmail(Variables.ToAddress, sSource + " error for UPC " + sUPC, sMessage);
        }
        #endregion

        #region SendAlertEmail
        /// <summary>
        /// Sends a mail through the SMTP host and port of the settings; a mail that cannot be sent is written to the exception file.
        /// </summary>
        public static void SendAlertEmail(string sToAddress, string sSubject, string sBody)
        {
            try
            {
                using (SmtpClient smtpClient = new SmtpClient(Variables.Setting("SmtpHost"), Convert.ToInt32(Variables.Setting("SmtpPort"))))
                using (MailMessage mailMessage = new MailMessage(Variables.Setting("FromAddress"), sToAddress, sSubject, sBody))
                {
                    smtpClient.Send(mailMessage);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("Utilities.SendAlertEmail:  Failed to send mail to " + sToAddress + ", subject:  " + sSubject);
                ErrorLog.LogToExceptionFile(ex);
            }
        }
        #endregion
    }
}
