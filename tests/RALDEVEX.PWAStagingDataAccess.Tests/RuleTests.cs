/*
 * These tests check the edge cases behind the jobs: ordering and skipping in the set-baseline
 * hand-out, conflicts and rollback on update, resets by age, business-day waits on the actuals
 * queue, the final-step rule for migrations, and the failure paths. Rows are mostly seeded with
 * raw SQL, so the state before each call is exact. Mail is caught by a local netDumbster SMTP
 * server, and file output is caught through AppendedTo.
 */
using System;
using System.IO;
using System.Linq;
using netDumbster.smtp;
using RALDEVEX.PWAUtility;
using Xunit;
using static RALDEVEX.PWAStagingDataAccess.DBUtilities;

namespace RALDEVEX.PWAStagingDataAccess.Tests
{
    /// <summary>
    /// The rules and branches that the jobs rest on, on a fresh staging database.
    /// </summary>
    public class RuleTests : StagingDatabase
    {
        /// <summary>
        /// This is the port the netDumbster server listens on; the mail assertions only pass if the
        /// library's SMTP settings use the same port.
        /// </summary>
        private const int iSmtpPort = 2525;

        /// <summary>
        /// Inserts one SetBaseLine row of type SS with both timestamps set to dtInserted. A null
        /// status is written as SQL NULL, which is kept apart from an empty string, because the
        /// hand-out treats them differently.
        /// </summary>
        private void QueueSetBaseline(string sUPC, string sProcessStatus, DateTime dtInserted)
        {
            Execute("INSERT INTO SetBaseLine (UPC, BaseLineTypeCode, ProcessStatus, Inserted_Date, Last_Update_Date) VALUES ('"
                + sUPC + "', 'SS', " + (sProcessStatus == null ? "NULL" : "'" + sProcessStatus + "'") + ", " + Sql(dtInserted) + ", " + Sql(dtInserted) + ")");
        }

        /// <summary>
        /// A NULL column comes back as DBNull, which the as cast turns into null; Scalar reads only
        /// the first row, so this is meant for UPCs that have a single row.
        /// </summary>
        private string ProcessStatusOf(string sUPC)
        {
            return Scalar("SELECT ProcessStatus FROM SetBaseLine WHERE UPC = '" + sUPC + "'") as string;
        }

        #region Process-template update queue
        [Fact]
        public void AddPWAProcessTemplateUpdateRecord_PendingRequestForSameRevision_TakesTheNewTemplates()
        {
            // Both requests share the UPC and revision 7, so the second is expected to overwrite
            // the pending one's templates, leaving one queued row that holds PSSE to POL.
            AddPWAProcessTemplateUpdateRecord(new PWAProcessTemplateUpdateRecord { UPC = "1201", CurrentEPT = "Pool", RequestedEPT = "PSSE", PoolRevisionId = 7 });
            AddPWAProcessTemplateUpdateRecord(new PWAProcessTemplateUpdateRecord { UPC = "1201", CurrentEPT = "PSSE", RequestedEPT = "POL", PoolRevisionId = 7 });

            PWAProcessTemplateUpdateRecord queued = Assert.Single(GetPWATemplateRecordsTobeProcessed());
            Assert.Equal(("PSSE", "POL"), (queued.CurrentEPT, queued.RequestedEPT));
        }

        [Fact]
        public void UpdatePWAProcessTemplateUpdate_OlderProcessedRequestForSameRevision_UpdatesThePendingOne()
        {
            // The same object is added, completed and then added again. The final update is
            // expected to reach the newer pending row rather than the completed one, so nothing is
            // left queued.
            PWAProcessTemplateUpdateRecord request = new PWAProcessTemplateUpdateRecord { UPC = "1202", CurrentEPT = "Pool", RequestedEPT = "PSSE", PoolRevisionId = 7 };
            AddPWAProcessTemplateUpdateRecord(request);
            request.ProcessStatus = "Complete";
            UpdatePWAProcessTemplateUpdate(request);
            AddPWAProcessTemplateUpdateRecord(request);

            Assert.Equal("True", UpdatePWAProcessTemplateUpdate(request));

            Assert.Empty(GetPWATemplateRecordsTobeProcessed());
        }
        #endregion

        #region GetNextSetBaselineRecord
        [Fact]
        public void GetNextSetBaselineRecord_HandsOutOldestPendingAndMarksItInProgress()
        {
            // 5201 is older, so it goes first even though it was inserted second; an empty status
            // counts as pending just like NULL, and the other row is left untouched.
            QueueSetBaseline("5202", null, DateTime.Now.AddMinutes(-5));
            QueueSetBaseline("5201", "", DateTime.Now.AddMinutes(-10));

            Assert.Equal("5201", GetNextSetBaselineRecord().UPC);

            Assert.Equal("InProgress", ProcessStatusOf("5201"));
            Assert.Null(ProcessStatusOf("5202"));
        }

        [Fact]
        public void GetNextSetBaselineRecord_SkipsUpcAlreadyInProgress()
        {
            // 5211 already has a request InProgress, so its newer pending request is skipped and
            // 5212 is handed out instead.
            QueueSetBaseline("5211", "InProgress", DateTime.Now.AddMinutes(-20));
            QueueSetBaseline("5211", null, DateTime.Now.AddMinutes(-10));
            QueueSetBaseline("5212", null, DateTime.Now.AddMinutes(-5));

            SetBaseLineInfo handedOut = GetNextSetBaselineRecord();

            Assert.Equal(("5212", "True"), (handedOut.UPC, handedOut.Results));
            Assert.Equal("InProgress", ProcessStatusOf("5212"));
        }

        [Fact]
        public void GetNextSetBaselineRecord_RetriesErrorsOnlyWhenNothingElseIsPending()
        {
            // The Error row is older, but it waits until no untouched request remains; the second
            // call then retries it and marks it InProgress.
            QueueSetBaseline("5221", "Error", DateTime.Now.AddMinutes(-10));
            QueueSetBaseline("5222", null, DateTime.Now.AddMinutes(-5));

            Assert.Equal("5222", GetNextSetBaselineRecord().UPC);
            Assert.Equal("5221", GetNextSetBaselineRecord().UPC);
            Assert.Equal("InProgress", ProcessStatusOf("5221"));
        }

        [Fact]
        public void GetNextSetBaselineRecord_AnswersEmptyUpcWhenNothingIsPending()
        {
            // With only an InProgress row present, nothing is handed out, and the answer is an
            // empty UPC with Results False.
            QueueSetBaseline("5231", "InProgress", DateTime.Now);

            SetBaseLineInfo handedOut = GetNextSetBaselineRecord();

            Assert.Equal(("", "False"), (handedOut.UPC, handedOut.Results));
        }
        #endregion

        #region UpdateSetBaseLineRecord
        [Fact]
        public void UpdateSetBaseLineRecord_StatusChangedUnderIt_ReportsConflictAndRollsBack()
        {
            // The row is InProgress, but the caller passes an empty expected status. The save is
            // refused with RECORDCONFLICT, and neither the status nor Processed_Date changes.
            QueueSetBaseline("5241", "InProgress", DateTime.Now);
            SetBaseLineInfo sbInfo = new SetBaseLineInfo { UPC = "5241", SetbaseLineId = 1, ProcessStatus = "Complete", ProcessedDate = DateTime.Now };

            string sResult = UpdateSetBaseLineRecord(sbInfo, "");

            Assert.Contains(RECORDCONFLICT, sResult);
            Assert.Equal("InProgress", ProcessStatusOf("5241"));
            Assert.Equal(DBNull.Value, Scalar("SELECT Processed_Date FROM SetBaseLine"));
        }

        [Fact]
        public void UpdateSetBaseLineRecord_FailedSave_RollsBackAndMailsTheError()
        {
            QueueSetBaseline("5251", null, DateTime.Now);
            // The trigger aborts every UPDATE on SetBaseLine, which forces the save to fail. The
            // row keeps its NULL status, and exactly one mail goes to the ToAddress setting with
            // the UPC in its subject.
            Execute("CREATE TRIGGER RefuseUpdates BEFORE UPDATE ON SetBaseLine BEGIN SELECT RAISE(ABORT, 'refused'); END;");
            using (SimpleSmtpServer smtpServer = SimpleSmtpServer.Start(iSmtpPort))
            {
                string sResult = UpdateSetBaseLineRecord(new SetBaseLineInfo { UPC = "5251", SetbaseLineId = 1, ProcessStatus = "InProgress" }, null);

                Assert.StartsWith("Error in Updating the Setbaseline record for -5251", sResult);
                Assert.Null(ProcessStatusOf("5251"));
                SmtpMessage mail = Assert.Single(smtpServer.ReceivedEmail);
                Assert.Contains("RALDEVEX.SetBaselines", mail.Subject);
                Assert.Contains("5251", mail.Subject);
                Assert.Equal(Variables.ToAddress, mail.ToAddresses.Single().Address);
            }
        }
        #endregion

        #region ClearSetBaseLineQueue
        [Fact]
        public void ClearSetBaseLineQueue_ResetsInProgressRowsOlderThanTheWaitTimeOnly()
        {
            // The rows are stamped one hour on either side of now plus InProgressQueueWaitTime.
            // With a setting of -2, 5261 lies 3 hours back and 5262 lies 1 hour back, so only
            // 5261, which is older than the cutoff, is reset to NULL.
            QueueSetBaseline("5261", "InProgress", DateTime.Now.AddHours(Variables.InProgressQueueWaitTime - 1));
            QueueSetBaseline("5262", "InProgress", DateTime.Now.AddHours(Variables.InProgressQueueWaitTime + 1));

            ClearSetBaseLineQueue();

            Assert.Null(ProcessStatusOf("5261"));
            Assert.Equal("InProgress", ProcessStatusOf("5262"));
        }
        #endregion

        #region Actuals queue
        [Fact]
        public void GetActualsQueues_ReturnsRecordsAddedAtLeastBusinessDaysToWaitWorkingDaysBack()
        {
            // Records are added 1 to 7 days back, plus one that is already processed and must
            // never be returned.
            for (int iDaysBack = 1; iDaysBack <= 7; iDaysBack++)
            {
                Execute("INSERT INTO ActualsQueue (UPC, AddedDt) VALUES ('" + iDaysBack + "', " + Sql(DateTime.Now.AddDays(-iDaysBack)) + ")");
            }
            Execute("INSERT INTO ActualsQueue (UPC, AddedDt, ProcessedDt) VALUES ('processed', " + Sql(DateTime.Now.AddDays(-7)) + ", " + Sql(DateTime.Now) + ")");

            // Working days between the day a record was added and today, counted on the calendar.
            var lExpected = Enumerable.Range(1, 7).Where(iDaysBack => Enumerable.Range(0, iDaysBack)
                .Count(i => DateTime.Today.AddDays(-i).DayOfWeek != DayOfWeek.Saturday && DateTime.Today.AddDays(-i).DayOfWeek != DayOfWeek.Sunday)
                >= Variables.BusinessDaysToWait).Select(i => i.ToString());

            // The UPCs are ordered by number to match the ascending expected list. On a Wednesday
            // with a wait of 2, one day back counts only Wednesday (1 day) and two days back
            // counts Wednesday and Tuesday (2 days), so UPCs 2 to 7 are expected.
            Assert.Equal(lExpected, GetActualsQueues().Select(a => a.UPC).OrderBy(u => int.Parse(u)));
        }

        [Fact]
        public void ResetActualsQueueByUpc_RefusesWhilePendingAndElseRequeuesLater()
        {
            // A fresh record is unprocessed, so the reset refuses it. Once it is processed, the
            // reset queues the same row again, with AddedDt set RejectActualBusinessDaysToWait
            // business days after today, and still only one row exists.
            SetActualsQueueRecord("6201");
            Assert.StartsWith("ResetActualsQueueByUpc:  Record pending", ResetActualsQueueByUpc("6201"));

            Execute("UPDATE ActualsQueue SET ProcessedDt = " + Sql(DateTime.Now));
            Assert.Equal("True", ResetActualsQueueByUpc("6201"));

            Assert.Equal("True", IsActualsQueuePending("6201"));
            DateTime dtAdded = (DateTime)Scalar("SELECT AddedDt FROM ActualsQueue WHERE UPC = '6201'");
            Assert.Equal(Utilities.AddBusinessDays(DateTime.Today, Variables.RejectActualBusinessDaysToWait), dtAdded.Date);
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM ActualsQueue"));
        }

        [Fact]
        public void UpdatePendingActualsQueueRecord_StoresEachKindOfReason()
        {
            // Three outcomes are tested. No error is stored as Project Published and ends the
            // pending state. A Publish Pending reason keeps the row pending and is stored without
            // its trailing text. Any other error is stored as is and is the only one that sends
            // mail.
            foreach (string sUPC in new[] { "6301", "6302", "6303" })
            {
                SetActualsQueueRecord(sUPC);
            }
            using (SimpleSmtpServer smtpServer = SimpleSmtpServer.Start(iSmtpPort))
            {
                Assert.Equal("True", UpdatePendingActualsQueueRecord("6301", false, ""));
                Assert.Equal("True", UpdatePendingActualsQueueRecord("6302", true, "Publish Pending:  Waiting for approval. Try later."));
                Assert.Equal("True", UpdatePendingActualsQueueRecord("6303", true, "Server busy"));

                Assert.Equal("Project Published.", Scalar("SELECT ErrorMessage FROM ActualsQueue WHERE UPC = '6301'"));
                Assert.Equal("False", IsActualsQueuePending("6301"));
                Assert.Equal("Publish Pending:  Waiting for approval", Scalar("SELECT ErrorMessage FROM ActualsQueue WHERE UPC = '6302'"));
                Assert.Equal("True", IsActualsQueuePending("6302"));
                Assert.Equal("Server busy", Scalar("SELECT ErrorMessage FROM ActualsQueue WHERE UPC = '6303'"));
                SmtpMessage alert = Assert.Single(smtpServer.ReceivedEmail);
                Assert.Contains("Server busy for UPC:  6303", alert.MessageParts[0].BodyData);
            }
            // 6301 is no longer pending, so a second update answers a message instead of True.
            Assert.StartsWith("UpdatePendingActualsQueueRecord:  No pending records", UpdatePendingActualsQueueRecord("6301", false, ""));
        }
        #endregion

        #region UpdateMigrationRecord
        [Theory]
        [InlineData("RevisionBaseLineSet", true, false, true)]
        [InlineData("RevisionBaseLineSet", true, true, false)]
        [InlineData("UpdateConstraint", false, false, true)]
        [InlineData("UpdateConstraint", true, false, false)]
        [InlineData("ScopingBaseline", true, true, true)]
        [InlineData("ScopingBaseline", false, true, false)]
        public void UpdateMigrationRecord_SetsProcessedDateForFinalStepOnly(string sStep, bool bHasActuals, bool bHasScoping, bool bProcessed)
        {
            // In these cases ProcessedDate is set only on the final step for the given flags:
            // RevisionBaseLineSet with actuals but no scoping, UpdateConstraint with neither, and
            // ScopingBaseline with both. The step itself is saved every time.
            Execute("INSERT INTO PoolPWAMigration (UPC) VALUES (10201)");

            UpdateMigrationRecord(new PwaMigration { UPC = 10201, MigrationStep = sStep, Status = "Complete" }, bHasActuals, bHasScoping);

            Assert.Equal(bProcessed, GetMigrationRecord(10201).ProcessedDate.HasValue);
            Assert.Equal(sStep, GetMigrationRecord(10201).MigrationStep);
        }
        #endregion

        #region SetPublishQueueRecord
        [Fact]
        public void SetPublishQueueRecord_SkipsNegativeUpcAndKeepsOneRowPerPair()
        {
            // A negative UPC is answered True but writes nothing. For 2201, the three calls leave
            // one row for each UPC and type pair, and the later P call, whose third argument is
            // null, clears the Processed_Date that the first call set.
            Assert.Equal("True", SetPublishQueueRecord("-2201", null, null, "P"));
            Assert.Equal(0L, Scalar("SELECT COUNT(*) FROM PublishQueue"));

            SetPublishQueueRecord("2201", null, DateTime.Now.ToString(), "P");
            SetPublishQueueRecord("2201", DateTime.Now.ToString(), null, "P");
            SetPublishQueueRecord("2201", null, null, "F");

            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM PublishQueue"));
            Assert.Equal(DBNull.Value, Scalar("SELECT Processed_Date FROM PublishQueue WHERE PublishTypeCode = 'P'"));
        }
        #endregion

        #region Failures
        [Fact]
        public void Job_DatabaseCannotBeOpened_ReturnsFailureAndWritesExceptionFile()
        {
            // Pointing DataDirectory at a folder that does not exist makes the connection fail to
            // open. The job answers with a failure string, and the same text lands in the
            // exception file together with SQLite's own message.
            AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(sDataDirectory, "missing", ""));
            string sResult = null;

            string sWritten = AppendedTo("ExceptionFile", () => sResult = SetDurationUpdatesRecord("1001", true));

            Assert.Contains("failed on Open", sResult);
            Assert.Contains(sResult, sWritten);
            Assert.Contains("unable to open database file", sWritten);
            // UpdateSetBaseLineRecord fails on the same unreachable database, with its own message
            // naming the UPC.
            Assert.StartsWith("Error in Updating Baseline Record for UPC - 5271", UpdateSetBaseLineRecord(new SetBaseLineInfo { UPC = "5271" }, null));
        }
        #endregion
    }
}
