/*
 * Each xUnit fact drives one job of the staging library end to end through the static DBUtilities
 * calls, the way a back-end service would call them. A test seeds its rows either with a library
 * call or with raw SQL through Execute, then reads the state back through the library's own
 * queries or through Scalar. Most calls answer with the strings "True" or "False", so the tests
 * compare strings and not bools. Every test seeds its own UPCs, so no test relies on another
 * having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static RALDEVEX.PWAStagingDataAccess.DBUtilities;

namespace RALDEVEX.PWAStagingDataAccess.Tests
{
    /// <summary>
    /// One test for each job, called as a PWA back-end service calls it, on a fresh staging database.
    /// </summary>
    public class JobTests : StagingDatabase
    {
        [Fact]
        public void J1_ProcessTemplateUpdateQueue()
        {
            // HasPWATemplateUpdateRecord is checked before the Add, so the later True can only
            // come from this request; PoolRevisionId 7 is read back afterwards to show the
            // revision survives the round trip.
            PWAProcessTemplateUpdateRecord request = new PWAProcessTemplateUpdateRecord { UPC = "1101", CurrentEPT = "Pool", RequestedEPT = "PSSE", PoolRevisionId = 7 };
            Assert.False(HasPWATemplateUpdateRecord("1101"));

            Assert.Equal("True", AddPWAProcessTemplateUpdateRecord(request));

            Assert.True(HasPWATemplateUpdateRecord("1101"));
            // Assert.Single checks that exactly one request is queued and returns it; a new
            // request is expected to start in ProcessStatus New.
            PWAProcessTemplateUpdateRecord queued = Assert.Single(GetPWATemplateRecordsTobeProcessed());
            Assert.Equal(("1101", "PSSE", "New", 7), (queued.UPC, queued.RequestedEPT, queued.ProcessStatus, queued.PoolRevisionId));
            // Saving the returned record as Complete is what takes it off
            // GetPWATemplateRecordsTobeProcessed, so that list is expected to hold only rows that
            // are not yet Complete.
            queued.ProcessStatus = "Complete";
            Assert.Equal("True", UpdatePWAProcessTemplateUpdate(queued));
            Assert.Empty(GetPWATemplateRecordsTobeProcessed());
        }

        [Fact]
        public void J2_PublishQueue()
        {
            // With no dates passed, the row counts as unprocessed and normal publish is allowed;
            // the second call for the same UPC and type passes a date as its third argument, and
            // AllowNormalPublish then answers False.
            Assert.Equal("True", SetPublishQueueRecord("2101", null, null, "P"));
            Assert.Equal("True", AllowNormalPublish("2101"));

            Assert.Equal("True", SetPublishQueueRecord("2101", null, DateTime.Now.ToString(), "P"));
            Assert.Equal("False", AllowNormalPublish("2101"));
        }

        [Fact]
        public void J3_PublishQueueThroughStoredProcedure()
        {
            // SetPublishQueueRecordByADO goes through the SqlCommand in System.Data.SqlClient, so
            // this also exercises the StoredProcedure branch that turns the call into an INSERT on
            // a view.
            Assert.Equal("True", SetPublishQueueRecordByADO("2001", "P"));
            Assert.Equal("True", AllowNormalPublish("2001"));

            // Raw SQL stamps every PublishQueue row as processed, which flips AllowNormalPublish
            // to False; the second ByADO call for the same pair is expected to clear that stamp on
            // the existing row rather than add a new one.
            Execute("UPDATE PublishQueue SET Processed_Date = " + Sql(DateTime.Now));
            Assert.Equal("False", AllowNormalPublish("2001"));
            Assert.Equal("True", SetPublishQueueRecordByADO("2001", "P"));
            Assert.Equal("True", AllowNormalPublish("2001"));
            // SQLite returns COUNT(*) as a 64-bit integer through Scalar, hence 1L; a count of 2
            // would mean the second call inserted a duplicate row.
            Assert.Equal(1L, Scalar("SELECT COUNT(*) FROM PublishQueue WHERE UPC = '2001' AND PublishTypeCode = 'P'"));
        }

        [Fact]
        public void J4_SetBaselineRequests()
        {
            // The parameterless overload looks across all UPCs, so on an empty database it answers
            // False, and after one request it answers True.
            Assert.Equal("False", IsSetBaseLinePending());

            Assert.Equal("True", SetBaselineDataRecord("4101", "SS"));

            Assert.Equal("True", IsSetBaseLinePending("4101"));
            Assert.Equal("True", IsSetBaseLinePending());
            Assert.False(IsSetbaselinesInProgress("4101"));
            // Deleting the request ends the pending state. A second delete of the same pair
            // answers a message starting "No new records found" instead of "False", and an unknown
            // type code such as XX is refused with its own message.
            Assert.Equal("True", DeleteBaselineDataRecord("4101", "SS"));
            Assert.Equal("False", IsSetBaseLinePending("4101"));
            Assert.StartsWith("No new records found", DeleteBaselineDataRecord("4101", "SS"));
            Assert.StartsWith("No BaselineTypeCode found", SetBaselineDataRecord("4101", "XX"));
        }

        [Fact]
        public void J5_SetBaselineHandOut()
        {
            // The result of SetBaselineDataRecord is not checked here, because J4 already covers
            // it.
            SetBaselineDataRecord("5101", "DA");

            // Handing out the request is what puts it InProgress, which IsSetbaselinesInProgress
            // then sees.
            SetBaseLineInfo handedOut = GetNextSetBaselineRecord();

            Assert.Equal(("5101", "DA", "True"), (handedOut.UPC, handedOut.BaselineTypeCode, handedOut.Results));
            Assert.True(IsSetbaselinesInProgress("5101"));
            handedOut.ProcessStatus = "Complete";
            handedOut.ProcessedDate = DateTime.Now;
            // The second argument is the status the caller expects the row to still have;
            // RuleTests shows that a mismatch is refused. Once the row is Complete, the UPC is no
            // longer pending.
            Assert.Equal("True", UpdateSetBaseLineRecord(handedOut, "InProgress"));
            Assert.Equal("False", IsSetBaseLinePending("5101"));

            // 5102 is queued before 5103. Excluding 5102 makes the hand-out skip to 5103;
            // GetNextPOLQueueRecord then takes 5102, and after CleanSBQueue, 5102 is expected not
            // to be in progress.
            SetBaselineDataRecord("5102", "SS");
            SetBaselineDataRecord("5103", "FP");
            Assert.Equal("5103", GetNextSetBaselineRecordExcludeUPC("5102").UPC);
            Assert.Equal("5102", GetNextPOLQueueRecord().UPC);
            CleanSBQueue();
            Assert.False(IsSetbaselinesInProgress("5102"));
        }

        [Fact]
        public void J6_ActualsQueue()
        {
            // A fresh actuals record is pending, yet GetActualsQueues returns nothing, because
            // that call only lists records added enough business days back (see the RuleTests
            // case).
            Assert.Equal("True", SetActualsQueueRecord("6101"));
            Assert.Equal("True", IsActualsQueuePending("6101"));
            Assert.Empty(GetActualsQueues());

            // Saving a ProcessedDt ends the pending state, and the processed record is then the
            // single one that GetRevisionsToPublish lists.
            ActualsInfo processed = new ActualsInfo { UPC = "6101", AddedDt = DateTime.Now, ProcessedDt = DateTime.Now, ErrorMessage = "Project pool created for revision 3." };
            Assert.Equal("True", UpdateActualsQueue(processed));

            Assert.Equal("False", IsActualsQueuePending("6101"));
            Assert.Equal("6101", Assert.Single(GetRevisionsToPublish()).UPC);
        }

        [Fact]
        public void J7_DurationUpdates()
        {
            // The flag from the latest call for the UPC is the one that GetAwaitingApprovalByUPC
            // reports: True after the first call, False after the second.
            Assert.Equal("True", SetDurationUpdatesRecord("1001", true));
            Assert.Equal("True", GetAwaitingApprovalByUPC("1001"));

            Assert.Equal("True", SetDurationUpdatesRecord("1001", false));
            Assert.Equal("False", GetAwaitingApprovalByUPC("1001"));
        }

        [Fact]
        public void J8_BackupDurationTasks()
        {
            List<BackupDurationTaskInfo> lTasks = new List<BackupDurationTaskInfo>
            {
                new BackupDurationTaskInfo { TaskName = "Design", Duration = "10d" },
                new BackupDurationTaskInfo { TaskName = "Review", Duration = "3d" }
            };
            // Both rows are stored for the UPC; the results are sorted before comparing, since the
            // order in which they are stored is not asserted.
            Assert.Equal("True", SetBackupDurationTasks("8101", lTasks));
            Assert.Equal(new[] { "Design:10d", "Review:3d" }, GetBackupDurationTasksByUPC("8101").Select(t => t.TaskName + ":" + t.Duration).OrderBy(s => s));

            // Saving a one-task list leaves only Design, so SetBackupDurationTasks replaces the
            // UPC's task set instead of adding to it.
            Assert.Equal("True", SetBackupDurationTasks("8101", lTasks.Take(1).ToList()));
            Assert.Equal("Design", Assert.Single(GetBackupDurationTasksByUPC("8101")).TaskName);
        }

        [Fact]
        public void J9_RebaselineFlags()
        {
            // The type codes passed here are what GetReBaseLineUpdates later copies into the
            // caller's list, in the same order.
            Assert.Equal("True", SetReBaseLineUpdatesRecord("9101", true, new List<string> { "SS", "FP" }));

            List<string> lRequiresRebaseline = new List<string>();
            // The list is filled in place and the answer is True; for a UPC that has no row, the
            // answer is False.
            Assert.Equal("True", GetReBaseLineUpdates("9101", lRequiresRebaseline));
            Assert.Equal(new[] { "SS", "FP" }, lRequiresRebaseline);
            Assert.Equal("False", GetReBaseLineUpdates("9102", lRequiresRebaseline));
        }

        [Fact]
        public void J10_PoolToPwaMigrationTracking()
        {
            // The start time lies a minute back, so the row the update stamps during the test
            // falls after it in the processed-since queries.
            DateTime dtStart = DateTime.Now.AddMinutes(-1);
            // 10101 has only an insert time and a phase, which makes it pending; 10102 is stored
            // as an Error at step ScopingBaseline. The two statements run as one Execute.
            Execute("INSERT INTO PoolPWAMigration (UPC, Inserted_Date, Phase) VALUES (10101, " + Sql(dtStart) + ", 2);"
                + "INSERT INTO PoolPWAMigration (UPC, Status, MigrationStep, Last_Update_Date) VALUES (10102, 'Error', 'ScopingBaseline', " + Sql(dtStart) + ");");

            Assert.Equal(10101, Assert.Single(GetPendingMigrationRecords()).UPC);
            Assert.Equal(10102, Assert.Single(GetErrorMigrationRecords()).UPC);
            // The Phase of 2 seeded above is read back, which shows GetMigrationRecord maps that
            // column.
            PwaMigration migration = GetMigrationRecord(10101);
            Assert.Equal(2, migration.Phase);

            migration.MigrationStep = "UpdateConstraint";
            migration.Status = "Complete";
            // UpdateConstraint with no actuals and no scoping is the final step (see the theory in
            // RuleTests), so this sets ProcessedDate and moves 10101 from pending to migrated.
            UpdateMigrationRecord(migration, false, false);

            Assert.Empty(GetPendingMigrationRecords());
            Assert.Equal(10101, Assert.Single(GetMigratedRecords()).UPC);
            // With false, both the migrated row and the errored row are returned; with true, only
            // 10101 is.
            Assert.Equal(new[] { 10101, 10102 }, GetProcessedRecords(dtStart, false).Select(m => m.UPC).OrderBy(u => u));
            Assert.Equal(10101, Assert.Single(GetProcessedRecords(dtStart, true)).UPC);
            Assert.Equal(10101, Assert.Single(GetProcessedRecordsForPost(dtStart)).UPC);
            // Queuing a set-baseline request for the UPC makes GetProcessedRecordsForPost drop it.
            SetBaselineDataRecord("10101", "FP");
            Assert.Empty(GetProcessedRecordsForPost(dtStart));
        }

        [Fact]
        public void J11_ArchivalQueue()
        {
            // The archival row is pending for the UPC alone and for its own revision 3, but not
            // when asked about revision 4.
            InsertArchivalRecord(new PwaArchive { UPC = 11101, PoolRevisionId = 3 });

            Assert.Equal("True", IsArchivalPending("11101"));
            Assert.Equal("True", IsArchivalPending("11101", 3));
            Assert.Equal("False", IsArchivalPending("11101", 4));
            Assert.Equal(11101, Assert.Single(GetPendingArchivalRecords()).UPC);
            PwaArchive archive = GetArchivalRecord(11101);
            Assert.Equal(3, archive.PoolRevisionId);

            // Saving an Error status ends the pending state and puts the row among those to
            // delete. CleanPWAQueue on the UPC then leaves it pending again.
            archive.ProcessStatus = "Error";
            archive.ErrorMessage = "Project is checked out.";
            UpdateArchivalRecord(archive);

            Assert.Equal("False", IsArchivalPending("11101"));
            Assert.Equal("Error", Assert.Single(GetPendingArchivalRecordsToDelete()).ProcessStatus);
            CleanPWAQueue("11101");
            Assert.Equal("True", IsArchivalPending("11101"));
        }

        [Fact]
        public void J12_RumsScheduleFeed()
        {
            // The second call repeats the UPC with the 60P date moved seven days on and
            // DateTime.MinValue for 60T. The read-back shows that 60P takes the new date while 60T
            // keeps its first date, and that there are still only two rows.
            DateTime dt60P = new DateTime(2026, 3, 2), dt60T = new DateTime(2026, 4, 6);
            InsertIntoPWARUMS("12101", dt60P, dt60T);
            InsertIntoPWARUMS("12101", dt60P.AddDays(7), DateTime.MinValue);

            using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
            {
                // The schedule is read straight from the context, ordered by activity code so the
                // two rows line up with the expected arrays.
                var lSchedule = pwaStagingEntities.PWAScheduleRUMS.OrderBy(o => o.Activity_Code).ToList();
                Assert.Equal(new[] { "60P", "60T" }, lSchedule.Select(o => o.Activity_Code));
                Assert.Equal(new DateTime?[] { dt60P.AddDays(7), dt60T }, lSchedule.Select(o => o.Actual_Begin_Date));
                // Both rows are expected to carry ToBeProcessed 1 and Created_User PWA, whatever
                // the call that wrote them.
                Assert.All(lSchedule, o => Assert.Equal(("12101", 1, "PWA"), (o.UPC, o.ToBeProcessed.Value, o.Created_User)));
            }
        }

        [Fact]
        public void J13_PolMigrationTracking()
        {
            DateTime dtStart = DateTime.Now.AddMinutes(-1);
            Execute("INSERT INTO POLMigrationQueue (UPC, Inserted_Date) VALUES (13101, " + Sql(dtStart) + ");"
                + "INSERT INTO POLMigrationQueue (UPC, MigrationStatus, Processed_Date) VALUES (13102, 'Error', " + Sql(dtStart) + ");");

            Assert.Equal(13101, Assert.Single(GetPendingMigrationPOLRecords()).UPC);
            Assert.Equal(13102, Assert.Single(GetErrorPOLMigrationRecords()).UPC);
            Assert.True(IsMIgrationToPSSEPending("13101"));
            POLMigration migration = GetPOLMigrationRecord(13101);
            migration.MigrationStatus = "Complete";
            migration.ValidationSuccess = 1;
            UpdatePOLMigrationRecord(migration);

            Assert.False(IsMIgrationToPSSEPending("13101"));
            Assert.True(IsMigratedToPSSE("13101"));
            Assert.False(IsMigratedToPSSE("13102"));
            Assert.Equal(new[] { 13101, 13102 }, GetMigratedPOLRecords().Select(m => m.UPC).OrderBy(u => u));
            Assert.Equal(13101, Assert.Single(GetProcessedPOLRecords(dtStart, false)).UPC);
            Assert.Equal(13101, Assert.Single(GetProcessedPOLRecords(dtStart, true)).UPC);
        }

        [Fact]
        public void J14_PolPublishQueue()
        {
            InsertPOLQueue(new POLQueue { UPC = 14101, PublishTypeCode = "P", RevisionID = 2, UserName = "scheduler" });
            InsertPOLQueue(new POLQueue { UPC = 14101, PublishTypeCode = "P", RevisionID = 3, UserName = "scheduler" });

            POLQueue pending = Assert.Single(GetPendingPOLPublishqueue());
            Assert.Equal((14101, 2, "scheduler"), (pending.UPC.Value, pending.RevisionID.Value, pending.UserName));
            POLQueue record = GetPOLPublishQueueRecord(14101);
            record.ProcessedDate = DateTime.Now;
            record.ProcessStatus = "Complete";
            UpdatePOLPublishQueue(record);

            Assert.Empty(GetPendingPOLPublishqueue());
            Assert.Equal("Complete", GetPOLPublishQueueRecord(14101).ProcessStatus);
        }

        [Fact]
        public void J15_DirectTableAccess()
        {
            // A fixed time is used so the read-back can be compared for exact equality.
            DateTime dtNow = new DateTime(2026, 12, 11, 9, 30, 15);
            using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
            {
                // One entity is added to each mapped set through the EF6 context, which checks
                // that every mapping writes its columns and reads them back.
                pwaStagingEntities.ActualsQueues.Add(new ActualsQueue { UPC = "15101", AddedDt = dtNow });
                pwaStagingEntities.BackupDurationTasks.Add(new BackupDurationTask { UPC = "15101", TaskName = "Design", DraftDuration = "5d" });
                pwaStagingEntities.CodePublishTypes.Add(new CodePublishType { code = "P", Description = "Publish" });
                pwaStagingEntities.DurationUpdates.Add(new DurationUpdate { UPC = "15101", AwaitingApproval = true });
                pwaStagingEntities.PublishQueues.Add(new PublishQueue { UPC = "15101", PublishTypeCode = "P", Inserted_Date = dtNow });
                pwaStagingEntities.ReBaseLineUpdates.Add(new ReBaseLineUpdate { UPC = "15101", RequiresDesignRebaseline = true });
                // The CodeBaseLineType is linked through the navigation property, so EF inserts it
                // before the SetBaseLine that refers to it.
                CodeBaseLineType codeBaseLineType = new CodeBaseLineType { code = "RB", Description = "Rebaseline" };
                pwaStagingEntities.CodeBaseLineTypes.Add(codeBaseLineType);
                pwaStagingEntities.SetBaseLines.Add(new SetBaseLine { UPC = "15101", CodeBaseLineType = codeBaseLineType, Inserted_Date = dtNow });
                pwaStagingEntities.debNotifications.Add(new debNotification { interface_system_nm = "PWA", processed_flag = 0, updated_dt = dtNow });
                pwaStagingEntities.PWAProcessTemplateUpdates.Add(new PWAProcessTemplateUpdate { UPC = "15101", RequestedEPT = "PSSE", PoolRevisionId = 4 });
                pwaStagingEntities.PoolPWAMigrations.Add(new PoolPWAMigration { UPC = 15101, MigrationStep = "UpdateConstraint", Phase = 2 });
                pwaStagingEntities.PWAScheduleRUMS.Add(new PWAScheduleRUM { UPC = "15101", Activity_Code = "60P", Created_Date = dtNow, transaction_seq = 42 });
                pwaStagingEntities.PWAScheduleCEDARs.Add(new PWAScheduleCEDAR { UPC = "15101", Activity_Code = "60T", Created_Date = dtNow, Comments = "cedar" });
                pwaStagingEntities.PoolPWASyncQueues.Add(new PoolPWASyncQueue { UPC = 15101, Processed = 1 });
                pwaStagingEntities.PWAProcessArchivals.Add(new PWAProcessArchival { UPC = 15101, ProcessStatus = "New" });
                pwaStagingEntities.POLMigrationQueues.Add(new POLMigrationQueue { UPC = 15101, MigrationStatus = "Complete", ValidationSuccess = 1 });
                pwaStagingEntities.POLPublishQueues.Add(new POLPublishQueue { UPC = 15101, RevisionID = 9, UserName = "scheduler" });
                // SaveChanges returns the number of rows written: seventeen, one for each Add.
                Assert.Equal(17, pwaStagingEntities.SaveChanges());
            }

            // A second context is used, so the values come from the database and not from the
            // entities the first context is still tracking.
            using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
            {
                Assert.Equal(dtNow, pwaStagingEntities.ActualsQueues.Single().AddedDt);
                Assert.Equal("5d", pwaStagingEntities.BackupDurationTasks.Single().DraftDuration);
                Assert.Equal("Publish", pwaStagingEntities.CodePublishTypes.Single().Description);
                Assert.True(pwaStagingEntities.DurationUpdates.Single().AwaitingApproval);
                // PublishQueueId is generated by the database, and on a fresh table the first row
                // gets 1.
                Assert.Equal(1, pwaStagingEntities.PublishQueues.Single().PublishQueueId);
                Assert.True(pwaStagingEntities.ReBaseLineUpdates.Single().RequiresDesignRebaseline);
                // The relation is checked from both sides: from the SetBaseLine to its code and
                // from the code to its SetBaseLines.
                Assert.Equal("RB", pwaStagingEntities.SetBaseLines.Single().CodeBaseLineType.code);
                Assert.Equal("15101", pwaStagingEntities.CodeBaseLineTypes.Single(o => o.code == "RB").SetBaseLines.Single().UPC);
                Assert.Equal("PWA", pwaStagingEntities.debNotifications.Single().interface_system_nm);
                Assert.Equal(4, pwaStagingEntities.PWAProcessTemplateUpdates.Single().PoolRevisionId);
                Assert.Equal("UpdateConstraint", pwaStagingEntities.PoolPWAMigrations.Single().MigrationStep);
                // transaction_seq is read back as a decimal, hence 42m.
                Assert.Equal(42m, pwaStagingEntities.PWAScheduleRUMS.Single().transaction_seq);
                Assert.Equal("cedar", pwaStagingEntities.PWAScheduleCEDARs.Single().Comments);
                Assert.Equal(1, pwaStagingEntities.PoolPWASyncQueues.Single().Processed);
                Assert.Equal("New", pwaStagingEntities.PWAProcessArchivals.Single().ProcessStatus);
                Assert.Equal(1, pwaStagingEntities.POLMigrationQueues.Single().ValidationSuccess);
                Assert.Equal("scheduler", pwaStagingEntities.POLPublishQueues.Single().UserName);
            }
        }
    }
}
