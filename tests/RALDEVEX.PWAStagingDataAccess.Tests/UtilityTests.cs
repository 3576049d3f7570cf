/*
 * Tests the PWAUtility helpers for business-day arithmetic, alert mail and job logging, each on a
 * fresh staging database inherited from StagingDatabase. The mail tests either start a local SMTP
 * server on the configured SmtpPort or rely on none listening. The file tests look only at the
 * text appended during the action.
 */
using System;
using System.Configuration;
using System.Linq;
using netDumbster.smtp;
using RALDEVEX.PWAUtility;
using Xunit;

namespace RALDEVEX.PWAStagingDataAccess.Tests
{
    /// <summary>
    /// The PWAUtility rules that every job rests on: working days, mail and the log file.
    /// </summary>
    public class UtilityTests : StagingDatabase
    {
        /// <summary>
        /// 2026-12-11 is a Friday, so one day forward lands on Monday the 14th, and three days back
        /// from Tuesday the 15th reach Thursday the 10th; zero days returns Saturday the 12th
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData("2026-12-11", 1, "2026-12-14")]
        [InlineData("2026-12-10", 3, "2026-12-15")]
        [InlineData("2026-12-14", -1, "2026-12-11")]
        [InlineData("2026-12-15", -3, "2026-12-10")]
        [InlineData("2026-12-12", 0, "2026-12-12")]
        public void AddBusinessDays_SkipsWeekendsBothWays(string sStart, int iDays, string sExpected)
        {
            Assert.Equal(DateTime.Parse(sExpected), Utilities.AddBusinessDays(DateTime.Parse(sStart), iDays));
        }

        [Fact]
        public void AddBusinessDays_NoDateCanBeFormed_ReturnsMinValue()
        {
            // From the last representable date no later day exists, and the expected result is
            // DateTime.MinValue rather than an exception.
            Assert.Equal(DateTime.MinValue, Utilities.AddBusinessDays(DateTime.MaxValue.Date, 1));
        }

        [Fact]
        public void SendAlertEmail_ReachesTheSmtpServerOfTheSettings()
        {
            // Disposing the server frees the port for later tests.
            using (SimpleSmtpServer smtpServer = SimpleSmtpServer.Start(Convert.ToInt32(ConfigurationManager.AppSettings["SmtpPort"])))
            {
                Utilities.SendAlertEmail("planner@localhost", "Queue stalled", "No record processed for 2 hours.");

                SmtpMessage mail = Assert.Single(smtpServer.ReceivedEmail);
                Assert.Equal(("planner@localhost", "Queue stalled"), (mail.ToAddresses.Single().Address, mail.Subject));
                Assert.Contains("No record processed for 2 hours.", mail.MessageParts[0].BodyData);
            }
        }

        [Fact]
        public void SendAlertEmail_NoSmtpServer_WritesTheFailureToTheExceptionFile()
        {
            // With no server on the port the send fails, and the test expects the failure to be
            // written to the exception file rather than thrown.
            string sWritten = AppendedTo("ExceptionFile", () => Utilities.SendAlertEmail("planner@localhost", "Queue stalled", "body"));

            Assert.Contains("Failed to send mail to planner@localhost", sWritten);
        }

        [Fact]
        public void Job_WritesBeginAndEndLinesToTheLogFile()
        {
            string sWritten = AppendedTo("LogFile", () => DBUtilities.SetBaselineDataRecord("7701", "SS"));

            // Exactly two new lines means that, between Begin and End, the job writes nothing else
            // to the log.
            string[] lLines = sWritten.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lLines.Length);
            Assert.Contains("Begin SetBaselineDataRecord, UPC: 7701", lLines[0]);
            Assert.Contains("End SetBaselineDataRecord, UPC: 7701", lLines[1]);
        }
    }
}
