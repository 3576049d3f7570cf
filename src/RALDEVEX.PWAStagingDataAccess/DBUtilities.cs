/*
 * Reads and writes the staging database's work-queue tables. Each call opens its own short-lived
 * Entity Framework context, and one method instead calls a stored procedure over plain ADO.NET.
 * Many tables work as queues in which a null processed date means pending: the Add and Set methods
 * insert or reopen rows, the Get methods copy matching rows into the nested plain classes, and the
 * Update methods stamp status, messages and processed dates. Set-baseline work is claimed by
 * GetNextSetBaselineRecord, which picks the oldest row and marks it InProgress through
 * UpdateSetBaseLineRecord. That method compares the stored status inside a transaction, and the
 * caller retries elsewhere on a conflict. Database failures inside the methods are logged to the
 * exception file and turned into a message, null or an empty result; GetPOLMigrationRecord alone
 * rethrows from its catch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALDEVEX.PWAUtility;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Data.SqlClient;

namespace RALDEVEX.PWAStagingDataAccess
{
    /// <summary>
    /// Holds only static methods, nested data classes and one constant, so no state is kept between
    /// calls. Separate callers, including separate processes, see each other's work only through
    /// the ProcessStatus and processed-date columns these methods read and write.
    /// </summary>
    public class DBUtilities
    {
        /// <summary>
        /// Message thrown by UpdateSetBaseLineRecord when a row's stored status no longer matches
        /// the status the caller read. That method returns the UPC followed by this text, so
        /// GetNextSetBaselineRecord and GetNextPOLQueueRecord test the result with Contains rather
        /// than Equals. The throw and both tests use this one constant, so changing its wording
        /// keeps them matched.
        /// </summary>
        public const string RECORDCONFLICT = "Record being processed by another process. ";

        #region Public Methods

        #region Class Access Methods

        #region AddPWAProcessTemplateUpdateRecord
        /// <summary>
        /// Queues a process-template change for one UPC and pool revision. An existing row for that
        /// pair with no ProcessedDate is reused: it is reset to status New with the new EPT values
        /// and a fresh InsertedDate, which moves it to the back of the oldest-first order in
        /// GetPWATemplateRecordsTobeProcessed. Once a row has a ProcessedDate it stays as history,
        /// and the next call for the pair adds a new row. Returns bool.TrueString, or a readable
        /// message when the database work fails.
        /// </summary>
        public static string AddPWAProcessTemplateUpdateRecord(PWAProcessTemplateUpdateRecord pwaTemplateUpdate)
        {
            // Built before the try, so a null argument throws to the caller instead of being
            // logged.
            string sMsg = " Current EPT: " + pwaTemplateUpdate.CurrentEPT + " Requested EPT : " + pwaTemplateUpdate.RequestedEPT;
            Logger.BeginLog("AddPWAProcessTemplateUpdateRecord", pwaTemplateUpdate.UPC, sMsg);
            string sResult = string.Empty;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    // Any and First repeat the same filter as two queries. If several pending rows
                    // match, First resets whichever one the database returns first, since no order
                    // is given.
                    bool bRecordExist = pwaStagingEntities.PWAProcessTemplateUpdates.Any(o => o.UPC == pwaTemplateUpdate.UPC
                    && o.PoolRevisionId == pwaTemplateUpdate.PoolRevisionId && o.ProcessedDate == null);
                    if (bRecordExist)
                    {
                        var record = pwaStagingEntities.PWAProcessTemplateUpdates.First(o => o.UPC == pwaTemplateUpdate.UPC
                        && o.PoolRevisionId == pwaTemplateUpdate.PoolRevisionId && o.ProcessedDate == null);
                        // Clearing ErrorMessage and setting status New makes a reused row look
                        // like a fresh request to the readers of this table.
                        record.ProcessedDate = null;
                        record.ErrorMessage = string.Empty;
                        record.InsertedDate = DateTime.Now;
                        record.ProcessStatus = "New";
                        record.CurrentEPT = pwaTemplateUpdate.CurrentEPT;
                        record.RequestedEPT = pwaTemplateUpdate.RequestedEPT;

                    }
                    else
                    {
                        // New rows leave ProcessedDate and ErrorMessage unset, so they count as
                        // pending straight away.
                        pwaStagingEntities.PWAProcessTemplateUpdates.Add(new PWAProcessTemplateUpdate
                        {
                            UPC = pwaTemplateUpdate.UPC,
                            InsertedDate = DateTime.Now,
                            CurrentEPT = pwaTemplateUpdate.CurrentEPT,
                            RequestedEPT = pwaTemplateUpdate.RequestedEPT,
                            PoolRevisionId = pwaTemplateUpdate.PoolRevisionId,
                            ProcessStatus = "New"
                        });
                    }
                    // One SaveChanges writes either the reset or the insert; there is no case that
                    // writes both.
                    pwaStagingEntities.SaveChanges();
                    sResult = bool.TrueString;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("Exception caught in SetBaselineDataRecord, Project name:  " + pwaTemplateUpdate.UPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = "Exception caught in AddPWAProcessTemplateUpdateRecord for Project:  " + pwaTemplateUpdate.UPC + ", " + sMsg + ".  Please contact your Administrator.";
            }

            Logger.EndLog("AddPWAProcessTemplateUpdateRecord", pwaTemplateUpdate.UPC, sMsg);
            return sResult;
        }
        #endregion

        #region AllowNormalPublish
        /// <summary>
        /// Returns bool.TrueString when PublishQueues holds an unprocessed row for the UPC, and
        /// bool.FalseString otherwise. On a database failure it returns the exception message, so a
        /// result that is neither string means the check did not run.
        /// </summary>
        public static string AllowNormalPublish(string sUPC)
        {
            string sResult = null;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.PublishQueues.Any
                        (o => o.UPC == sUPC && o.Processed_Date == null) ?
                        bool.TrueString : bool.FalseString;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.AllowNormalPublish:  Failed for UPC:  " + sUPC + "\n");
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }

            return sResult;
        }
        #endregion

        #region DeleteBaselineDataRecord
        /// <summary>
        /// Withdraws a pending set-baseline request by removing the first unprocessed row that
        /// matches the project and baseline type code. Rows that already have a Processed_Date are
        /// kept. If several pending rows match, one call removes one of them. When none match, a
        /// message naming the project and code is returned instead of bool.TrueString.
        /// </summary>
        public static string DeleteBaselineDataRecord(string sProjectName, string sCodeBaseLineTypeCode)
        {
            string sMsg = ", Baseline Type Code: " + sCodeBaseLineTypeCode;
            Logger.BeginLog("DeleteBaselineDataRecord", sProjectName, sMsg);
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    bool bRecordExist = pwaStagingEntities.SetBaseLines.Any(o =>
                        o.UPC == sProjectName && o.BaseLineTypeCode == sCodeBaseLineTypeCode && o.Processed_Date == null);
                    if (bRecordExist)
                    {
                        // FirstOrDefault repeats the Any filter as a second query, and the removal
                        // is saved at once with SaveChanges.
                        var record = pwaStagingEntities.SetBaseLines.Where(o => o.UPC == sProjectName && o.BaseLineTypeCode == sCodeBaseLineTypeCode && o.Processed_Date == null).FirstOrDefault();
                        pwaStagingEntities.SetBaseLines.Remove(record);
                        pwaStagingEntities.SaveChanges();
                        sResult = bool.TrueString;
                    }
                    else
                    {
                        sResult = "No new records found in SetBaseline table for Project:  " + sProjectName + ", BaselineTypeCode:  " + sCodeBaseLineTypeCode;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("Exception caught in DeleteBaselineDataRecord, Project name:  " + sProjectName);
                ErrorLog.LogToExceptionFile(ex);
                sResult = "Exception caught in DeleteBaselineDataRecord for Project:  " + sProjectName + ", BaselineTypeCode:  " + sCodeBaseLineTypeCode + ".  Please contact your Administrator.";
            }

            Logger.EndLog("DeleteBaselineDataRecord", sProjectName, sMsg);
            return sResult;
        }
        #endregion

        #region GetActualsQueues
        /// <summary>
        /// Returns a list of ActualsInfo for pending projects in the ActualsQueue table that are older than Variables.BusinessDaysToWait
        /// </summary>
        public static List<ActualsInfo> GetActualsQueues()
        {
            // Starts empty, so an empty queue gives an empty list; only a failure replaces it with
            // null.
            List<ActualsInfo> lActualsInfo = new List<ActualsInfo>();
            try
            {
                using (PWAStaging_Entities pwaStaging = new PWAStaging_Entities())
                {
                    // The Any guard lets an empty queue return without running the row query; the
                    // result is the same either way.
                    if (pwaStaging.ActualsQueues.Any(o => o.ProcessedDt == null))
                    {
                        // Get a list of all pending Actuals in queue
                        foreach (ActualsQueue rec in pwaStaging.ActualsQueues.Where(o => o.ProcessedDt == null))
                        {
                            // AddedDt.Value throws when a pending row has no AddedDt, and the
                            // catch then returns null for the whole call rather than a partial
                            // list.
                            DateTime dtAdded = rec.AddedDt.Value;
                            // The due date is AddedDt moved forward by
                            // Variables.BusinessDaysToWait business days and truncated to
                            // midnight. Comparing it with DateTime.Today makes a row eligible from
                            // the start of its due day. For example, if the due date works out to
                            // a Thursday, the row is skipped on Wednesday and returned from
                            // Thursday on.
                            DateTime dtDue = Utilities.AddBusinessDays(dtAdded, Variables.BusinessDaysToWait).Date;
                            // DateTime.MinValue is taken to mean that AddBusinessDays failed for
                            // this row.
                            if (dtDue != DateTime.MinValue)
                            {
                                if (DateTime.Today.Date >= dtDue)
                                {
                                    ActualsInfo rAc = new ActualsInfo();
                                    rAc.ActualsQueue_Id = rec.ActualsQueue_Id;
                                    rAc.UPC = rec.UPC;
                                    rAc.AddedDt = (DateTime)rec.AddedDt;
                                    lActualsInfo.Add(rAc);
                                }
                            }
                            else
                            {
                                string sMsg = "PWAStagingDataAccess.DBUtilities.GetActualsQueues:  AddBusinessDays returned unexpected date value:  " + dtDue.ToString();
                                ErrorLog.LogToExceptionFile(sMsg);
                                // break stops the scan, so the rows collected before this one are
                                // returned and the rest wait for a later call.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetActualsQueues:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                lActualsInfo = null;
            }

            return lActualsInfo;
        }
        #endregion

        #region GetRevisionsToPublish
        /// <summary>
        /// Lists queue rows processed within the last Variables.BusinessDaysToWait business days
        /// whose ErrorMessage contains Variables.Message_ProjectPoolCreated, so here the message
        /// column serves as an outcome marker. Unlike GetActualsQueues, a failure is logged and the
        /// list gathered so far is returned, possibly empty but never null.
        /// </summary>
        public static List<ActualsInfo> GetRevisionsToPublish()
        {
            List<ActualsInfo> lActualsInfo = new List<ActualsInfo>();
            // Computed before the try, so an exception from AddBusinessDays reaches the caller.
            // The cutoff is today at midnight moved back by the wait, and a row qualifies when its
            // ProcessedDt is at or after that cutoff.
            DateTime dtProcessedSince = Utilities.AddBusinessDays(DateTime.Now.Date, -Variables.BusinessDaysToWait);
            try
            {

                using (PWAStaging_Entities pwaStaging = new PWAStaging_Entities())
                {
                    // Guard only; the real filter on date and message is in the next query.
                    if (pwaStaging.ActualsQueues.Any(o => o.ProcessedDt != null))
                    {
                        var records = pwaStaging.ActualsQueues.Where(o => o.ProcessedDt >= dtProcessedSince && o.ErrorMessage.Contains(Variables.Message_ProjectPoolCreated));
                        foreach (ActualsQueue rec in records)
                        {
                            ActualsInfo rAc = new ActualsInfo();
                            rAc.ActualsQueue_Id = rec.ActualsQueue_Id;
                            rAc.UPC = rec.UPC;
                            rAc.AddedDt = (DateTime)rec.AddedDt;
                            lActualsInfo.Add(rAc);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetActualsQueues:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }

            return lActualsInfo;

        }
        #endregion

        #region GetAwaitingApprovalByUPC
        /// <summary>
        /// Reports whether the DurationUpdates row that SetDurationUpdatesRecord writes for this
        /// UPC has AwaitingApproval set. The result is bool.TrueString or bool.FalseString, or the
        /// exception message on failure. A UPC with no row reads as bool.FalseString.
        /// </summary>
        public static string GetAwaitingApprovalByUPC(string sUPC)
        {
            string sResult = null;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.DurationUpdates.Any
                        (o => o.UPC == sUPC && o.AwaitingApproval == true) == true ?
                        bool.TrueString : bool.FalseString;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetAwaitingApprovalByUPC:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }

            return sResult;
        }
        #endregion

        #region GetBackupDurationTasksByUPC
        /// <summary>
        /// Returns the backup tasks that SetBackupDurationTasks saved for a UPC, copying the stored
        /// DraftDuration into Duration. No tasks gives an empty list and a failure gives null, so
        /// callers can tell the two apart.
        /// </summary>
        public static List<BackupDurationTaskInfo> GetBackupDurationTasksByUPC(string sUPC)
        {
            List<BackupDurationTaskInfo> lBackupDurationTasksInfo = new List<BackupDurationTaskInfo>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.BackupDurationTasks.Any(o => o.UPC == sUPC))
                    {
                        var backupDurationtasks = pwaStagingEntities.BackupDurationTasks.Where(o => o.UPC == sUPC);
                        foreach (BackupDurationTask task in backupDurationtasks)
                        {
                            BackupDurationTaskInfo backupDurationTask = new BackupDurationTaskInfo();
                            backupDurationTask.TaskName = task.TaskName;
                            backupDurationTask.Duration = task.DraftDuration;
                            lBackupDurationTasksInfo.Add(backupDurationTask);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetBackupDurationTasksByUPC:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);

                lBackupDurationTasksInfo = null;
            }

            return lBackupDurationTasksInfo;
        }
        #endregion

        #region GetNextSetBaselineRecord
        /// <summary>
        /// Returns the oldest pending set baseline record and marks it in progress
        /// </summary>
        public static SetBaseLineInfo GetNextSetBaselineRecord()
        {
            // Claims one set-baseline row for the calling worker. Each pass picks a candidate,
            // checks that no other row of the same UPC is InProgress, and then asks
            // UpdateSetBaseLineRecord to switch the candidate to InProgress. That switch happens
            // only if the stored status is still the one read here. A busy UPC or a lost race
            // sends the next pass to other UPCs through GetNextSetBaselineRecordExcludeUPC. The
            // returned UPC is empty unless a claim succeeded.
            Logger.BeginLog("GetNextSetBaselineRecord", "0", "");
            SetBaseLineInfo sbInfo = new SetBaseLineInfo();
            // Stays bool.FalseString unless UpdateSetBaseLineRecord is reached, so a run that
            // finds nothing ends with an empty UPC.
            string sRecordUpdated = bool.FalseString;
            string sCurrentProcessStatus = string.Empty;
            bool bRecordFound = false, bRetryprocess = false;
            // Set only from candidates picked on the normal path; retry passes skip every row of
            // this UPC.
            string sExcludeUPC = string.Empty;
            try
            {
                // The while clause tests iRetryCount++ < 1 starting from -1, so it sees -1, then
                // 0, then 1. The third test fails, so the body runs at most three times. The
                // counter moves only while bRecordFound is true, because && stops before it
                // otherwise.
                int iRetryCount = -1;

                do
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        if (!bRetryprocess)
                        {
                            // First tier: the oldest pending row by Inserted_Date whose status is
                            // neither InProgress nor Error. This includes rows that
                            // SetBaselineDataRecord reopened with an empty status.
                            var setBaseLine = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null && o.ProcessStatus != "InProgress"
                     && o.ProcessStatus != "Error");
                            // Count and the following FirstOrDefault are separate queries.
                            // sCurrentProcessStatus keeps the status actually read, so the later
                            // update can tell whether another process changed the row in the
                            // meantime.
                            if (setBaseLine.Count() > 0)
                            {
                                SetBaseLine sbLine = setBaseLine.OrderBy(x => x.Inserted_Date).FirstOrDefault();
                                sbInfo.BaselineTypeCode = sbLine.BaseLineTypeCode;
                                sbInfo.ErrorMessage = string.Empty;
                                sbInfo.SetbaseLineId = sbLine.SetBaseLine_Id;
                                sExcludeUPC = sbInfo.UPC = sbLine.UPC;
                                sCurrentProcessStatus = sbLine.ProcessStatus;
                            }
                            else
                            {
                                //Retry on errors.
                                setBaseLine = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null && o.ProcessStatus.Equals("Error"));
                                // Second tier, used only when no fresh row is waiting: the oldest
                                // Error row is retried, so errored rows never get ahead of new
                                // requests.
                                if (setBaseLine.Count() > 0)
                                {
                                    SetBaseLine sbLine = setBaseLine.OrderBy(x => x.Inserted_Date).FirstOrDefault();
                                    sbInfo.BaselineTypeCode = sbLine.BaseLineTypeCode;
                                    sbInfo.ErrorMessage = string.Empty;
                                    sbInfo.SetbaseLineId = sbLine.SetBaseLine_Id;
                                    sExcludeUPC = sbInfo.UPC = sbLine.UPC;
                                    sCurrentProcessStatus = sbLine.ProcessStatus;
                                }
                            }
                        }
                        else
                        {
                            // Retry pass: the candidate comes from the other UPCs, and its stored
                            // ProcessStatus becomes the expected status for the update.
                            sbInfo = GetNextSetBaselineRecordExcludeUPC(sExcludeUPC);
                            sCurrentProcessStatus = sbInfo.ProcessStatus;
                        }
                    }
                    //If we find a record lets update the record status to "InProgress" and resend it to the agent to process.  
                    if (!string.IsNullOrEmpty(sbInfo.UPC))
                    {
                        // Both flags take the same value. When the UPC already has an InProgress
                        // row, the loop repeats and the next pass looks only at other UPCs.
                        bRecordFound = bRetryprocess = IsSetbaselinesInProgress(sbInfo.UPC);

                        //Sometimes, two process will pick the same UPC to process. In that case we wait to let other process to finish processing.
                        if (!bRecordFound)
                        {
                            // Written into sbInfo before the update; UpdateSetBaseLineRecord
                            // copies it to the row only when the stored status still equals
                            // sCurrentProcessStatus.
                            sbInfo.ProcessStatus = "InProgress";
                            //Update "InProgress" in the status
                            sRecordUpdated = UpdateSetBaseLineRecord(sbInfo, sCurrentProcessStatus);
                            // A conflict means another process changed the row first. The worker
                            // waits Variables.ThreadWaitInMS milliseconds and then tries rows of
                            // other UPCs.
                            if (sRecordUpdated.Contains(RECORDCONFLICT))
                            {
                                System.Threading.Thread.Sleep(Variables.ThreadWaitInMS);
                                bRetryprocess = true;
                                bRecordFound = true;
                            }
                            else
                                bRetryprocess = false;
                        }

                    }
                }
                while (bRecordFound == true && iRetryCount++ < 1);
                // Results holds bool.TrueString after a claim, the UPC plus conflict text after a
                // last failed attempt, or another error message.
                sbInfo.Results = sRecordUpdated;
                //If we didn't update any records.
                if (!sRecordUpdated.Equals(bool.TrueString))
                {
                    // An empty UPC is how callers learn that nothing was claimed; the other fields
                    // may still describe the last candidate.
                    sbInfo.UPC = string.Empty;
                }

            }
            catch (Exception ex)
            {
                // Only the inner exception's text is recorded, so an exception without one leaves
                // just the prefix.
                sbInfo.Results = "Error in GetNextSetBaselineRecord - " + ex.InnerException?.ToString();
                ErrorLog.LogToExceptionFile("Error in GetNextSetBaselineRecord - " + ex.InnerException?.ToString());
            }
            Logger.EndLog("GetNextSetBaselineRecord", sbInfo.UPC, "BaselineTypeCode - " + sbInfo.BaselineTypeCode);
            return sbInfo;
        }
        #endregion

        #region GetNextSetBaselineRecordExcludeUPC
        /// <summary>
        /// Makes the same two-tier choice as the normal path of GetNextSetBaselineRecord, oldest
        /// fresh row first and then oldest Error row, but skips every row of the given UPC. It also
        /// copies ProcessStatus into the result so the caller can use it as the expected status. It
        /// only reads and marks nothing. When nothing qualifies, the returned object has a null
        /// UPC, which callers test with string.IsNullOrEmpty.
        /// </summary>
        public static SetBaseLineInfo GetNextSetBaselineRecordExcludeUPC(string UPC)
        {
            Logger.BeginLog("GetNextSetBaselineRecordExcludeUPC", "0", UPC);
            SetBaseLineInfo sbInfo = new SetBaseLineInfo();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {

                    // !o.UPC.Equals(UPC) drops all rows of the excluded UPC, not only the
                    // candidate that was busy.
                    var setBaseLine = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null && !o.UPC.Equals(UPC) && o.ProcessStatus != "InProgress" && o.ProcessStatus != "Error");

                    if (setBaseLine.Count() > 0)
                    {
                        SetBaseLine sbLine = setBaseLine.OrderBy(x => x.Inserted_Date).FirstOrDefault();
                        sbInfo.BaselineTypeCode = sbLine.BaseLineTypeCode;
                        sbInfo.ErrorMessage = string.Empty;
                        sbInfo.SetbaseLineId = sbLine.SetBaseLine_Id;
                        sbInfo.UPC = sbLine.UPC;
                        sbInfo.ProcessStatus = sbLine.ProcessStatus;
                    }
                    else
                    {
                        //Retry on errors.
                        setBaseLine = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null && !o.UPC.Equals(UPC) && o.ProcessStatus.Equals("Error"));
                        if (setBaseLine.Count() > 0)
                        {
                            SetBaseLine sbLine = setBaseLine.OrderBy(x => x.Inserted_Date).FirstOrDefault();
                            sbInfo.BaselineTypeCode = sbLine.BaseLineTypeCode;
                            sbInfo.ErrorMessage = string.Empty;
                            sbInfo.SetbaseLineId = sbLine.SetBaseLine_Id;
                            sbInfo.UPC = sbLine.UPC;
                            sbInfo.ProcessStatus = sbLine.ProcessStatus;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sbInfo.Results = "Error in GetNextSetBaselineRecordExcludeUPC - " + ex.InnerException?.ToString();
                ErrorLog.LogToExceptionFile("Error in GetNextSetBaselineRecordExcludeUPC - " + ex.InnerException?.ToString());
            }
            Logger.EndLog("GetNextSetBaselineRecordExcludeUPC", sbInfo.UPC, "BaselineTypeCode - " + sbInfo.BaselineTypeCode);
            return sbInfo;
        }
        #endregion

        #region GetPWATemplateRecordsTobeProcessed
        /// <summary>
        /// Returns the template update records that are pending or in error, oldest first
        /// </summary>
        public static List<PWAProcessTemplateUpdateRecord> GetPWATemplateRecordsTobeProcessed()
        {
            // Reads the template-update queue with up to three attempts. A pass is repeated while
            // it produced no records, whether the table held none or the query threw. Each pass
            // opens its own context.
            Logger.BeginLog("PWAProcessTemplateUpdateRecord", "0", "");
            List<PWAProcessTemplateUpdateRecord> lRecordsToProcess = new List<PWAProcessTemplateUpdateRecord>();
            int iRecordCount = 0;
            try
            {
                // iRetryCount++ < 1 is tested before iRecordCount and starts from -1, so it sees
                // -1, 0 and 1. At most three passes run, and a first pass that finds records ends
                // the loop after that pass.
                int iRetryCount = -1;

                do
                {
                    try
                    {
                        // Cleared at the start of every pass, so rows added by an earlier pass
                        // that threw part way are not returned twice.
                        lRecordsToProcess.Clear();
                        using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                        {
                            // Errored rows are included even after UpdatePWAProcessTemplateUpdate
                            // has stamped a ProcessedDate. They therefore come back on every call
                            // until their status changes to something other than Error or
                            // Validation Error.
                            if (pwaStagingEntities.PWAProcessTemplateUpdates.Any(o => o.ProcessedDate == null || o.ProcessStatus.Equals("Error") || o.ProcessStatus.Equals("Validation Error")))
                            {

                                // Ordered by InsertedDate, so the oldest request is first;
                                // AddPWAProcessTemplateUpdateRecord's reset of InsertedDate moves
                                // a reused row to the end.
                                var records = pwaStagingEntities.PWAProcessTemplateUpdates.Where(o => o.ProcessedDate == null || o.ProcessStatus.Equals("Error") || o.ProcessStatus.Equals("Validation Error")).OrderBy(p => p.InsertedDate);
                                foreach (PWAProcessTemplateUpdate rec in records)
                                {
                                    PWAProcessTemplateUpdateRecord record = new PWAProcessTemplateUpdateRecord();
                                    record.CurrentEPT = rec.CurrentEPT;
                                    record.ErrorMessage = rec.ErrorMessage;
                                    record.InsertedDate = rec.InsertedDate;
                                    record.PoolRevisionId = rec.PoolRevisionId;
                                    record.ProcessStatus = rec.ProcessStatus;
                                    record.RequestedEPT = rec.RequestedEPT;
                                    record.UPC = rec.UPC;
                                    lRecordsToProcess.Add(record);

                                }
                            }
                        }
                        // Not reached when the pass throws, so iRecordCount keeps its earlier
                        // value and the loop condition asks for another pass.
                        iRecordCount = lRecordsToProcess.Count;
                    }
                    catch (Exception ex)
                    {
                        // The attempt number logged is 0, 1 or 2 for the first, second and third
                        // pass.
                        ErrorLog.LogToExceptionFile("Error in PWAProcessTemplateUpdateRecord - attempt " + (iRetryCount + 1) + ex.InnerException?.ToString());
                    }
                }
                while (iRetryCount++ < 1 && iRecordCount <= 0);
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("Error in PWAProcessTemplateUpdateRecord - " + ex.InnerException?.ToString());
            }
            Logger.EndLog("PWAProcessTemplateUpdateRecord", "lRecordsToProcess count-", iRecordCount.ToString());
            return lRecordsToProcess;
        }

        #endregion

        #region GetReBaseLineUpdates
        /// <summary>
        /// Turns the ReBaseLineUpdates flags for a UPC back into the short codes that
        /// SetReBaseLineUpdatesRecord accepts, appending them to the caller's list in the order SS,
        /// DA, FP. For example, a row with the scoping and final flags set adds SS and then FP. The
        /// list is not cleared first, so earlier entries stay. Returns bool.TrueString when a row
        /// exists, bool.FalseString when none does, or a message on failure.
        /// </summary>
        public static string GetReBaseLineUpdates(string sUPC, List<string> lRequiresRebaseline)
        {
            string sResult = bool.FalseString;
            ReBaseLineUpdate rAdd;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.ReBaseLineUpdates.Any(o => o.UPC == sUPC))
                    {
                        // Only the first row for the UPC is read, matching the one row per UPC
                        // that SetReBaseLineUpdatesRecord keeps.
                        rAdd = pwaStagingEntities.ReBaseLineUpdates.Where(o => o.UPC == sUPC).First();

                        if (rAdd.RequiresScopingRebaseline == true)
                            lRequiresRebaseline.Add("SS");
                        if (rAdd.RequiresDesignRebaseline == true)
                            lRequiresRebaseline.Add("DA");
                        if (rAdd.RequiresFinalRebaseline == true)
                            lRequiresRebaseline.Add("FP");

                        sResult = bool.TrueString;
                    }
                }
            }
            catch (Exception ex)
            {
                sResult = "PWAStagingDataAccess.DBUtilities.GetReBaseLineUpdates failed.  Exception message:  " + ex.Message;
                ErrorLog.LogToExceptionFile(sResult);
                ErrorLog.LogToExceptionFile(ex);
            }

            return sResult;
        }
        #endregion

        #region GetErrorMigrationRecords
        /// <summary>
        /// Lists PoolPWAMigrations rows whose Status is Error, copying step, dates, phase and
        /// readiness; ErrorMessage is not copied. Returns an empty list when there are none and
        /// null on failure.
        /// </summary>
        public static List<PwaMigration> GetErrorMigrationRecords()
        {
            List<PwaMigration> migrationErrorList = new List<PwaMigration>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.Status.Equals("Error")))
                    {

                        var records = pwaStagingEntities.PoolPWAMigrations.Where(o => o.Status.Equals("Error"));
                        foreach (PoolPWAMigration rec in records)
                        {
                            PwaMigration migrationError = new PwaMigration();
                            migrationError.UPC = rec.UPC;
                            migrationError.MigrationStep = rec.MigrationStep;
                            migrationError.Status = rec.Status;
                            migrationError.InsertedDate = rec.Inserted_Date;
                            migrationError.ProcessedDate = rec.Processed_Date;
                            migrationError.Phase = rec.Phase;
                            migrationError.ReadyToMigrate = rec.ReadyToMigrate;
                            migrationErrorList.Add(migrationError);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetErrorMigrationRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                migrationErrorList = null;
            }

            return migrationErrorList;
        }
        #endregion

        #region GetProcessedRecords for Post Migration and Reports


        /// <summary>
        /// Lists migrations that finished phase 2, meaning processed, status Complete and Phase 2,
        /// and that have no unprocessed SetBaseLines row left. The pending check goes through
        /// IsSetBaseLinePending one UPC at a time, and each call opens its own context. The outer
        /// Any only gates the query.
        /// </summary>
        public static List<PwaMigration> GetProcessedRecordsForPost(DateTime t)
        {
            List<PwaMigration> migrationProcessedList = new List<PwaMigration>();
            string RetVal = bool.FalseString;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.Last_Update_Date != null))
                    {

                        var records = pwaStagingEntities.PoolPWAMigrations.Where(o => o.Processed_Date != null && o.Status.Equals("Complete") &&
                        o.Phase ==2);
                        foreach (PoolPWAMigration rec in records)
                        {
                            // Migration rows key on an int UPC while SetBaseLines uses text, hence
                            // ToString. A failed pending check returns null, which is not
                            // bool.FalseString, so that UPC is left out.
                            RetVal = IsSetBaseLinePending(rec.UPC.ToString());
                            if (RetVal.Equals(bool.FalseString))
                            {
                                PwaMigration migrationProcessed = new PwaMigration();
                                migrationProcessed.UPC = rec.UPC;
                                migrationProcessed.MigrationStep = rec.MigrationStep;
                                migrationProcessed.Status = rec.Status;
                                migrationProcessed.InsertedDate = rec.Inserted_Date;
                                migrationProcessed.ProcessedDate = rec.Processed_Date;
                                migrationProcessed.Phase = rec.Phase;
                                migrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                                migrationProcessed.Error = rec.ErrorMessage;
                                migrationProcessedList.Add(migrationProcessed);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetProcessedRecordsForPost:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                migrationProcessedList = null;
            }

            return migrationProcessedList;
        }


        /// <summary>
        /// Has two report modes. With bPMO false it returns every migration row that has been
        /// updated at all (Last_Update_Date set) and does not use t. With bPMO true it returns rows
        /// that completed after t, plus rows at step Not ready for Migration updated at or after t.
        /// Returns an empty list when there are none and null on failure.
        /// </summary>
        public static List<PwaMigration> GetProcessedRecords(DateTime t, bool bPMO)
        {
            List<PwaMigration> migrationProcessedList = new List<PwaMigration>();
            try
            {

                DateTime today = t;
                if (!bPMO)
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.Last_Update_Date != null))
                        {

                            var records = pwaStagingEntities.PoolPWAMigrations.Where(o => o.Last_Update_Date != null);
                            foreach (PoolPWAMigration rec in records)
                            {
                                PwaMigration migrationProcessed = new PwaMigration();
                                migrationProcessed.UPC = rec.UPC;
                                migrationProcessed.MigrationStep = rec.MigrationStep;
                                migrationProcessed.Status = rec.Status;
                                migrationProcessed.InsertedDate = rec.Inserted_Date;
                                migrationProcessed.ProcessedDate = rec.Processed_Date;
                                migrationProcessed.Phase = rec.Phase;
                                migrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                                migrationProcessed.Error = rec.ErrorMessage;
                                migrationProcessedList.Add(migrationProcessed);
                            }

                        }
                    }
                }
                else
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.Processed_Date > today ||
                        o.MigrationStep.Equals("Not ready for Migration") && o.Last_Update_Date >= today))
                        {

                            // && binds tighter than ||, so this reads as (processed after t and
                            // Complete) or (Not ready for Migration and updated at or after t).
                            // With t at midnight, a row completed at 09:00 that day is included. A
                            // row processed exactly at midnight is not, because the first test is
                            // strict.
                            var records = pwaStagingEntities.PoolPWAMigrations.Where(o => o.Processed_Date > today && o.Status.Equals("Complete") ||
                            o.MigrationStep.Equals("Not ready for Migration") && o.Last_Update_Date >= today );
                            foreach (PoolPWAMigration rec in records)
                            {
                                PwaMigration migrationProcessed = new PwaMigration();
                                migrationProcessed.UPC = rec.UPC;
                                migrationProcessed.MigrationStep = rec.MigrationStep;
                                migrationProcessed.Status = rec.Status;
                                migrationProcessed.InsertedDate = rec.Inserted_Date;
                                migrationProcessed.ProcessedDate = rec.Processed_Date;
                                migrationProcessed.Phase = rec.Phase;
                                migrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                                migrationProcessed.Error = rec.ErrorMessage;
                                migrationProcessedList.Add(migrationProcessed);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetProcessedRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                migrationProcessedList = null;
            }

            return migrationProcessedList;
        }





        /// <summary>
        /// Returns every processed migration row together with its validation outcome,
        /// ValidationSuccess and PostMigrationValidationMessage, which the other migration readers
        /// do not copy.
        /// </summary>
        public static List<PwaMigration> GetMigratedRecords()
        {
            List<PwaMigration> migrationProcessedList = new List<PwaMigration>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.Processed_Date != null))
                    {

                        var records = pwaStagingEntities.PoolPWAMigrations.Where(o => o.Processed_Date != null);
                        foreach (PoolPWAMigration rec in records)
                        {
                            PwaMigration migrationProcessed = new PwaMigration();
                            migrationProcessed.UPC = rec.UPC;
                            migrationProcessed.MigrationStep = rec.MigrationStep;
                            migrationProcessed.Status = rec.Status;
                            migrationProcessed.InsertedDate = rec.Inserted_Date;
                            migrationProcessed.ProcessedDate = rec.Processed_Date;
                            migrationProcessed.Phase = rec.Phase;
                            migrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                            migrationProcessed.Error = rec.ErrorMessage;
                            migrationProcessed.PostValidationMessage = rec.PostMigrationValidationMessage;
                            migrationProcessed.ValidationSuccess = rec.ValidationSuccess;
                            migrationProcessedList.Add(migrationProcessed);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetProcessedRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                migrationProcessedList = null;
            }

            return migrationProcessedList;
        }
        #endregion

        #region GetPendingMigrationRecords
        /// <summary>
        /// Pending work is either a row that was never started (Status null) or one whose
        /// InitiationBaselineSet step completed and has no Processed_Date yet. Because &amp;&amp;
        /// binds tighter than ||, null-status rows qualify whatever their step or date.
        /// </summary>
        public static List<PwaMigration> GetPendingMigrationRecords()
        {
            List<PwaMigration> pendingMigrationList = new List<PwaMigration>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {

                    if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.Status == null || 
                    o.MigrationStep.Equals("InitiationBaselineSet") &&
                    o.Status.Equals("Complete") && o.Processed_Date == null))
                    {
                        var pending = pwaStagingEntities.PoolPWAMigrations.Where(o => o.Status == null ||
                        o.MigrationStep.Equals("InitiationBaselineSet") &&
                        o.Status.Equals("Complete") && o.Processed_Date == null);
                        foreach (PoolPWAMigration rec in pending)
                        {
                            PwaMigration migration = new PwaMigration();
                            migration.UPC = rec.UPC;
                            migration.MigrationStep = rec.MigrationStep;
                            migration.Status = rec.Status;
                            migration.InsertedDate = rec.Inserted_Date;
                            migration.ProcessedDate = rec.Processed_Date;
                            migration.Phase = rec.Phase;
                            migration.ReadyToMigrate = rec.ReadyToMigrate;
                            pendingMigrationList.Add(migration);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPendingMigrationRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                pendingMigrationList = null;
            }

            return pendingMigrationList;
        }
        #endregion

        #region GetMigrationRecord
        /// <summary>
        /// Copies the first migration row for the UPC. When there is none, or the query fails, the
        /// fresh object comes back unchanged with UPC 0 and an empty MigrationStep, so callers
        /// detect absence through UPC 0. Failures are only logged.
        /// </summary>
        public static PwaMigration GetMigrationRecord(int UPC)
        {
            PwaMigration pwaMigration = new PwaMigration();
            try
            {

                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.UPC == UPC))
                    {
                        var record = pwaStagingEntities.PoolPWAMigrations.Where(o => o.UPC == UPC).First();
                        pwaMigration.UPC = record.UPC;
                        pwaMigration.MigrationStep = record.MigrationStep;
                        pwaMigration.Status = record.Status;
                        pwaMigration.InsertedDate = record.Inserted_Date;
                        pwaMigration.ProcessedDate = record.Processed_Date;
                        pwaMigration.Phase = record.Phase;
                        pwaMigration.ReadyToMigrate = record.ReadyToMigrate;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetMigrationRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }

            return pwaMigration;
        }
        #endregion

        #region Update Migration Record

        /// <summary>
        /// Writes a migration step's outcome back to the row for pm.UPC and decides whether the
        /// migration is finished. Processed_Date is stamped only when pm has no ProcessedDate and
        /// the step is the last one for the project's shape: RevisionBaseLineSet with actuals and
        /// no scoping, UpdateConstraint without actuals, or ScopingBaseline with both. With the
        /// defaults, both true, only ScopingBaseline ends it. A missing row is ignored.
        /// </summary>
        public static void UpdateMigrationRecord(PwaMigration pm, bool bHasActuals = true, bool bHasScoping = true)
        {
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PoolPWAMigrations.Any(o => o.UPC == pm.UPC))
                    {
                        var record = pwaStagingEntities.PoolPWAMigrations.Where(o => o.UPC == pm.UPC).First();
                        record.MigrationStep = pm.MigrationStep;
                        record.Last_Update_Date = DateTime.Now;
                        record.Status = pm.Status;
                        record.ReadyToMigrate = pm.ReadyToMigrate;
                        record.ErrorMessage = pm.Error;
                        // Example: bHasActuals true, bHasScoping false, step RevisionBaseLineSet
                        // and no ProcessedDate on pm stamps the row now, while the same step with
                        // bHasScoping true leaves it pending. A null MigrationStep throws here,
                        // and the update is only logged.
                        if (pm.MigrationStep.Equals("RevisionBaseLineSet") && !pm.ProcessedDate.HasValue
                            && bHasActuals && !bHasScoping)
                            record.Processed_Date = DateTime.Now;
                        if (pm.MigrationStep.Equals("UpdateConstraint") && !pm.ProcessedDate.HasValue
                            && !bHasActuals)
                            record.Processed_Date = DateTime.Now;
                        if (pm.MigrationStep.Equals("ScopingBaseline") && !pm.ProcessedDate.HasValue
                            && bHasActuals && bHasScoping)
                            record.Processed_Date = DateTime.Now;
                        // The validation fields are overwritten on every call, so a caller that
                        // leaves them unset clears the stored values.
                        record.ValidationSuccess = pm.ValidationSuccess;
                        record.PostMigrationValidationMessage = pm.PostValidationMessage;
                        // Phase is copied only when the new value is 3; any other value leaves the
                        // stored phase as it is.
                        if (pm.Phase == 3)
                            record.Phase = pm.Phase;
                        pwaStagingEntities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetMigrationRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
        }
        #endregion

        #region GetPendingArchivalRecordsToDelete
        /// <summary>
        /// Lists archival rows that were processed but did not end Complete, newest InsertedDate
        /// first. A row stamped by UpdateArchivalRecord with an error message and a status other
        /// than Complete lands here. Returns an empty list when there are none and null on failure.
        /// </summary>
        public static List<PwaArchive> GetPendingArchivalRecordsToDelete()
        {
            List<PwaArchive> pendingArchiveList = new List<PwaArchive>();
            // Converted outside the try, so an unparsable setting throws to the caller.
            int RecCountToProcess = Convert.ToInt32(Variables.RecCountToProcess);
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PWAProcessArchivals.Any(o => o.ProcessedDate != null && !o.ProcessStatus.Equals("Complete")))
                    {
                        var records = pwaStagingEntities.PWAProcessArchivals.Where(o => o.ProcessedDate != null && !o.ProcessStatus.Equals("Complete")).OrderByDescending(p => p.InsertedDate);
                        foreach (PWAProcessArchival rec in records)
                        {
                            PwaArchive archive = new PwaArchive();
                            archive.UPC = rec.UPC;
                            archive.InsertedDate = rec.InsertedDate;
                            archive.PoolRevisionId = rec.PoolRevisionId;
                            archive.ProcessStatus = rec.ProcessStatus;
                            pendingArchiveList.Add(archive);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPendingArchivalRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                pendingArchiveList = null;
            }

            return pendingArchiveList;
        }
        #endregion

        #region GetPendingArchivalRecords
        /// <summary>
        /// Returns at most Variables.RecCountToProcess unprocessed archival rows, newest
        /// InsertedDate first. With 50 pending rows and a setting of 10, the ten newest come back
        /// and the older forty wait for later calls. Returns null on failure.
        /// </summary>
        public static List<PwaArchive> GetPendingArchivalRecords()
        {
            List<PwaArchive> pendingArchiveList = new List<PwaArchive>();
            int RecCountToProcess = Convert.ToInt32(Variables.RecCountToProcess);
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PWAProcessArchivals.Any(o => o.ProcessedDate == null))
                    {
                        // InsertArchivalRecord stores only the date part, so rows inserted on the
                        // same day tie on InsertedDate and their order among themselves is left to
                        // the database.
                        var records = pwaStagingEntities.PWAProcessArchivals.Where(o => o.ProcessedDate == null).OrderByDescending(p => p.InsertedDate).Take(RecCountToProcess);
                        foreach (PWAProcessArchival rec in records)
                        {
                            PwaArchive archive = new PwaArchive();
                            archive.UPC = rec.UPC;
                            archive.InsertedDate = rec.InsertedDate;
                            archive.PoolRevisionId = rec.PoolRevisionId;
                            archive.ProcessStatus = rec.ProcessStatus;
                            pendingArchiveList.Add(archive);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPendingArchivalRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                pendingArchiveList = null;
            }

            return pendingArchiveList;
        }
        #endregion

        #region GetArchivalRecord
        /// <summary>
        /// Copies the first archival row for the UPC. A missing row or a failure returns an empty
        /// PwaArchive whose UPC is null.
        /// </summary>
        public static PwaArchive GetArchivalRecord(int UPC)
        {
            PwaArchive pwaArchive = new PwaArchive();
            try
            {

                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PWAProcessArchivals.Any(o => o.UPC == UPC))
                    {
                        var record = pwaStagingEntities.PWAProcessArchivals.Where(o => o.UPC == UPC).First();
                        pwaArchive.UPC = record.UPC;
                        pwaArchive.InsertedDate = record.InsertedDate;
                        pwaArchive.PoolRevisionId = record.PoolRevisionId;
                        pwaArchive.ProcessedDate = record.ProcessedDate;
                        pwaArchive.ProcessStatus = record.ProcessStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetArchivalRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }

            return pwaArchive;
        }
        #endregion

        #region UpdateArchivalRecord

        /// <summary>
        /// Records progress on the archival row for pa.UPC. Status, LastUpdateDate and ErrorMessage
        /// are written on every call, and a null message clears the stored one. ProcessedDate is
        /// stamped only when an error message is supplied, so an update without one keeps the row
        /// pending for GetPendingArchivalRecords and IsArchivalPending. A missing row is ignored,
        /// and the end log is written in finally even when the update fails.
        /// </summary>
        public static void UpdateArchivalRecord(PwaArchive pa)
        {
            try
            {
                Logger.BeginLog("UpdateArchivalRecord", 0, pa.UPC.ToString() + "-" + pa.ProcessStatus + "-" + pa.ErrorMessage);
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PWAProcessArchivals.Any(o => o.UPC == pa.UPC))
                    {
                        var record = pwaStagingEntities.PWAProcessArchivals.Where(o => o.UPC == pa.UPC).First();
                        record.ProcessStatus = pa.ProcessStatus;
                        record.LastUpdateDate = DateTime.Now;
                        // Example: status Error with a message stamps ProcessedDate, while status
                        // Complete with an empty message leaves it null.
                        if (!string.IsNullOrEmpty(pa.ErrorMessage))
                            record.ProcessedDate = DateTime.Now;
                        record.ErrorMessage = pa.ErrorMessage;
                        pwaStagingEntities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.UpdateArchivalRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("UpdateArchivalRecord", 0, pa.UPC.ToString() + "-" + pa.ProcessStatus);
            }
        }

        #endregion

        #region InsertArchivalRecord

        /// <summary>
        /// Adds an archival request only when the UPC has no archival row at all, processed or not.
        /// A UPC archived before keeps its old row, and CleanPWAQueue is what returns that row to
        /// pending. InsertedDate holds only the date part, and ProcessStatus is left unset.
        /// </summary>
        public static void InsertArchivalRecord(PwaArchive pa)
        {
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (!pwaStagingEntities.PWAProcessArchivals.Any(o => o.UPC == pa.UPC))
                    {
                        PWAProcessArchival newRec = new PWAProcessArchival();
                        newRec.UPC = pa.UPC;
                        newRec.InsertedDate = DateTime.Now.Date;
                        newRec.PoolRevisionId = pa.PoolRevisionId;
                        pwaStagingEntities.PWAProcessArchivals.Add(newRec);
                        pwaStagingEntities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("InsertArchivalRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
        }
        #endregion

        #region IsArchivalPending
        /// <summary>
        /// Returns bool.TrueString when the UPC has an unprocessed archival row and
        /// bool.FalseString otherwise. The project name must parse as an int: text such as abc
        /// throws inside the try, is logged, and leaves the result null, a third outcome that
        /// callers must handle.
        /// </summary>
        public static string IsArchivalPending(string sProjectName)
        {
            Logger.BeginLog("*****IsArchivalPending", sProjectName, string.Empty);
            string sResult = null;
            int iupc = 0;
            try
            {
                // Convert.ToInt32 throws FormatException for non-numeric text and
                // OverflowException for values outside the int range. Both are caught below.
                iupc = Convert.ToInt32(sProjectName);
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.PWAProcessArchivals.Any(o => o.UPC == iupc && o.ProcessedDate == null) ? bool.TrueString : bool.FalseString;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.IsArchivalPending:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("IsArchivalPending", sProjectName, string.Empty);
            }
            return sResult;
        }


        #endregion

        #region IsArchivalPending
        /// <summary>
        /// Same check narrowed to one pool revision, so a pending row for another revision of the
        /// same UPC gives bool.FalseString.
        /// </summary>
        public static string IsArchivalPending(string sProjectName, int PoolRevisionId)
        {
            Logger.BeginLog("*****IsArchivalPending", sProjectName, string.Empty);
            string sResult = null;
            int iupc = 0;
            try
            {
                iupc = Convert.ToInt32(sProjectName);
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.PWAProcessArchivals.Any(o => o.UPC == iupc && o.PoolRevisionId == PoolRevisionId && o.ProcessedDate == null) ? bool.TrueString : bool.FalseString;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.IsArchivalPending:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("IsArchivalPending", sProjectName, string.Empty);
            }
            return sResult;
        }


        #endregion

        #region IsActualsQueuePending
        /// <summary>
        /// Returns bool.TrueString when an unprocessed ActualsQueues row exists for the project,
        /// bool.FalseString when none does, and null if the query fails.
        /// </summary>
        public static string IsActualsQueuePending(string sProjectName)
        {
            Logger.BeginLog("IsActualsQueuePending", sProjectName, string.Empty);
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.ActualsQueues.Any(o => o.UPC == sProjectName && o.ProcessedDt == null) ? bool.TrueString : bool.FalseString;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.IsActualsQueuePending:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("IsActualsQueuePending", sProjectName, string.Empty);
            }
            return sResult;
        }
        #endregion

        #region HasPWATemplateUpdateRecord
        /// <summary>
        /// Reports whether any template-update row exists for the project, processed or not. A
        /// failed query returns true, so callers act as if a record existed when the table cannot
        /// be read.
        /// </summary>
        public static bool HasPWATemplateUpdateRecord(string sProjectName)
        {
            Logger.BeginLog("*****HasPWATemplateUpdateRecord", sProjectName, string.Empty);
            bool bResult = false;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    bResult = pwaStagingEntities.PWAProcessTemplateUpdates.Any(o => o.UPC == sProjectName);

                }
            }
            catch (Exception ex)
            {
                bResult = true;
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.HasPWATemplateUpdateRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("HasPWATemplateUpdateRecord", sProjectName, bResult.ToString());
            }
            return bResult;
        }
        #endregion

        #region IsSetbaselinesInProgress
        /// <summary>
        /// True when any SetBaseLines row for the UPC is marked InProgress.
        /// GetNextSetBaselineRecord uses it to avoid claiming a second row for a UPC another worker
        /// holds. A failed query returns false, and the result is written to the exception log on
        /// every call from the finally block.
        /// </summary>
        public static bool IsSetbaselinesInProgress(string UPC)
        {
            bool bResult = false;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    // Processed_Date is not tested, so a row left InProgress after processing
                    // still counts as busy.
                    bResult = pwaStagingEntities.SetBaseLines.Any(o => o.UPC.Equals(UPC) && o.ProcessStatus.Equals("InProgress"));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("Error in IsSetbaselinesInProgress - " + ex.InnerException?.ToString());
            }
            finally
            {
                ErrorLog.LogToExceptionFile("IsSetbaselinesInProgress - " + bResult.ToString());
            }
            return bResult;
        }
        #endregion

        #region IsSetBaseLinePending
        /// <summary>
        /// Returns bool.TrueString when the project has any SetBaseLines row without a
        /// Processed_Date; InProgress and Error rows count too, because only the date is checked.
        /// Returns null on failure. GetProcessedRecordsForPost keeps a UPC only when this returns
        /// bool.FalseString.
        /// </summary>
        public static string IsSetBaseLinePending(string sProjectName)
        {
            Logger.BeginLog("*****IsSetBaseLinePending", sProjectName, string.Empty);
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.SetBaseLines.Any(o => o.UPC == sProjectName && o.Processed_Date == null) ? bool.TrueString : bool.FalseString;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.IsSetBaseLinePending:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("IsSetBaseLinePending", sProjectName, string.Empty);
            }
            return sResult;
        }

        /// <summary>
        /// Same test across all projects: bool.TrueString while anything is left in the
        /// set-baseline queue.
        /// </summary>
        public static string IsSetBaseLinePending()
        {
            Logger.BeginLog("*****IsSetBaseLinePending", string.Empty, string.Empty);
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    sResult = pwaStagingEntities.SetBaseLines.Any(o => o.Processed_Date == null) ? bool.TrueString : bool.FalseString;

                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.IsSetBaseLinePending:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
            finally
            {
                Logger.EndLog("IsSetBaseLinePending", string.Empty, string.Empty);
            }
            return sResult;
        }
        #endregion

        #region ResetActualsQueueByUpc
        /// <summary>
        /// Puts a project back into the actuals queue with a delayed start. A row that is still
        /// pending blocks the reset, and a message is returned. Otherwise the first processed row
        /// is reopened, or a new row is added, with AddedDt set
        /// Variables.RejectActualBusinessDaysToWait business days after now. GetActualsQueues then
        /// waits a further Variables.BusinessDaysToWait business days from that AddedDt, so with
        /// settings 2 and 3 the row comes due only after both waits, 2 and then 3.
        /// </summary>
        public static string ResetActualsQueueByUpc(string sProjectName)
        {
            string sResult = string.Empty;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    // Don't modify anything while a record is still pending (ProcessedDt is NULL)
                    if (pwaStagingEntities.ActualsQueues.Any(o => o.UPC == sProjectName && o.ProcessedDt == null))
                    {
                        sResult = "ResetActualsQueueByUpc:  Record pending with null ProcessedDt for Project:  " + sProjectName + ".  No updates made.";
                    }
                    else
                    {
                        // A DateTime.MinValue result is taken to mean that AddBusinessDays failed,
                        // and nothing is written.
                        DateTime dtResult = Utilities.AddBusinessDays(DateTime.Now, Variables.RejectActualBusinessDaysToWait);

                        if (dtResult != DateTime.MinValue)
                        {
                            bool bProcessed = pwaStagingEntities.ActualsQueues.Any(o => o.UPC == sProjectName && o.ProcessedDt != null);

                            if (bProcessed == true)
                            {
                                // Only the first processed row returned is reopened; any other
                                // processed rows for the UPC stay as they are.
                                ActualsQueue Rec = pwaStagingEntities.ActualsQueues.First(o => o.UPC == sProjectName && o.ProcessedDt != null);
                                Rec.ProcessedDt = null;
                                // ErrorMessage now holds a note of the reset time, replacing the
                                // earlier outcome text.
                                Rec.ErrorMessage = "Reset AddedDt on " + DateTime.Now.ToString();
                                Rec.AddedDt = dtResult;
                            }
                            else
                            {
                                ActualsQueue addrec = new ActualsQueue
                                {
                                    UPC = sProjectName,
                                    AddedDt = dtResult,
                                    ProcessedDt = null,
                                    ErrorMessage = null
                                };
                                pwaStagingEntities.ActualsQueues.Add(addrec);
                            }
                            pwaStagingEntities.SaveChanges();
                            sResult = bool.TrueString;
                        }
                        else
                        {
                            sResult = "Call to AddBusinessDays return unexpected date:  " + dtResult.ToString() + ".  No updates made";
                        }
                    }
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile(ex);
                sResult = "ResetActualsQueueByUpc:  Entity Exception occurred processing Project:  " + sProjectName + ".  Exception message:  " + ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile(ex);
                sResult += "ResetActualsQueueByUpc:  Exception occurred processing Project:  " + sProjectName + ".  Exception message:  " + ex.Message;
            }

            return sResult;
        }
        #endregion

        #region SetBackupDurationTasks
        /// <summary>
        /// Replaces the saved backup tasks for a UPC with the given list. The old rows are deleted
        /// and saved first, then the new ones are inserted and saved by a second SaveChanges. A
        /// failure in that second step therefore leaves the UPC with no backup tasks. An empty list
        /// just clears them. Returns bool.TrueString or the exception message.
        /// </summary>
        public static string SetBackupDurationTasks(string sUPC, List<BackupDurationTaskInfo> lBackupDurationTasks)
        {
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    //If old record exists delete it.
                    if (pwaStagingEntities.BackupDurationTasks.Any(o => o.UPC == sUPC))
                    {
                        var BDTasks = pwaStagingEntities.BackupDurationTasks.Where(o => o.UPC == sUPC);
                        foreach (BackupDurationTask BDTask in BDTasks)
                        {
                            pwaStagingEntities.BackupDurationTasks.Remove(BDTask);
                        }
                        // The delete is committed on its own before any insert is tried.
                        pwaStagingEntities.SaveChanges();
                    }
                    // Each entry becomes its own row; the list is not checked for repeated task
                    // names.
                    foreach (BackupDurationTaskInfo backupDurationTask in lBackupDurationTasks)
                    {
                        BackupDurationTask Bdtask = new BackupDurationTask
                        {
                            UPC = sUPC,
                            TaskName = backupDurationTask.TaskName,
                            DraftDuration = backupDurationTask.Duration
                        };
                        pwaStagingEntities.BackupDurationTasks.Add(Bdtask);
                    }
                    pwaStagingEntities.SaveChanges();
                    sResult = bool.TrueString;
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile(ex);
                sResult += ex.Message;
            }

            return sResult;
        }
        #endregion

        #region SetBaselineDataRecord

        /// <summary>
        /// Requests a baseline of the given type for a project, provided the code exists in
        /// CodeBaseLineTypes; otherwise a message is returned and nothing changes. One row is kept
        /// per project and code. An existing row, processed or not, is reopened with an empty
        /// ProcessStatus, no Processed_Date and a fresh Inserted_Date. That moves it to the back of
        /// the oldest-first queue read by GetNextSetBaselineRecord. Returns bool.TrueString on
        /// success.
        /// </summary>
        public static string SetBaselineDataRecord(string sProjectName, string sCodeBaseLineTypeCode)
        {
            string sMsg = ", Baseline Type Code: " + sCodeBaseLineTypeCode;
            Logger.BeginLog("SetBaselineDataRecord", sProjectName, sMsg);
            string sResult = null;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    bool bCodeBaseLineTypeCode = pwaStagingEntities.CodeBaseLineTypes.Any(o => o.code.Equals(sCodeBaseLineTypeCode));
                    if (bCodeBaseLineTypeCode)
                    { 
                        bool bRecordExist = pwaStagingEntities.SetBaseLines.Any(o =>
                        o.UPC == sProjectName && o.BaseLineTypeCode == sCodeBaseLineTypeCode);
                        if (bRecordExist)
                        {
                            // Matches on project and code only, so a processed row is reopened
                            // instead of a second row being added.
                            var record = pwaStagingEntities.SetBaseLines.First(o =>
                                o.UPC == sProjectName && o.BaseLineTypeCode == sCodeBaseLineTypeCode);
                            // Reopening also clears ErrorMessage and sets an empty status, so a
                            // row that had failed is picked up in the first selection tier as a
                            // fresh request rather than in the Error retry tier.
                            record.Processed_Date = null;
                            record.ErrorMessage = string.Empty;
                            record.Inserted_Date = DateTime.Now;
                            record.ProcessStatus = string.Empty;
                            record.Last_Update_Date = DateTime.Now;
                        }
                        else
                        {
                            if (pwaStagingEntities.CodeBaseLineTypes.Any(o => o.code.Equals(sCodeBaseLineTypeCode)))
                            {
                                CodeBaseLineType codeBaseline = pwaStagingEntities.CodeBaseLineTypes.First(o => o.code.Equals(sCodeBaseLineTypeCode));
                                // The code stored is taken from the CodeBaseLineTypes row, so it
                                // carries that table's exact value.
                                pwaStagingEntities.SetBaseLines.Add(new SetBaseLine
                                {
                                    UPC = sProjectName,
                                    Inserted_Date = DateTime.Now,
                                    BaseLineTypeCode = codeBaseline.code,
                                    Last_Update_Date = DateTime.Now
                                });
                            }
                        }
                        pwaStagingEntities.SaveChanges();
                        sResult = bool.TrueString;
                    }
                    else
                    {
                        sResult = "No BaselineTypeCode found in CodeBaselineTypes table that matches:  " + sCodeBaseLineTypeCode;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("Exception caught in SetBaselineDataRecord, Project name:  " + sProjectName);
                ErrorLog.LogToExceptionFile(ex);
                sResult = "Exception caught in SetBaselineDataRecord for Project:  " + sProjectName + ", BaselineTypeCode:  " + sCodeBaseLineTypeCode + ".  Please contact your Administrator.";
            }

            Logger.EndLog("SetBaselineDataRecord", sProjectName, sMsg);
            return sResult;
        }
        #endregion

        #region SetDurationUpdatesRecord
        /// <summary>
        /// Upserts the AwaitingApproval flag for a UPC: the first existing row is overwritten,
        /// otherwise a new row is added. GetAwaitingApprovalByUPC reads it back. Returns
        /// bool.TrueString or the exception message.
        /// </summary>
        public static string SetDurationUpdatesRecord(string sUPC, bool bAwaitingApproval)
        {
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    bool bRecordExist = pwaStagingEntities.DurationUpdates.Any(o => o.UPC == sUPC);
                    if (bRecordExist)
                    {
                        var record = pwaStagingEntities.DurationUpdates.First(o => o.UPC == sUPC);
                        record.AwaitingApproval = bAwaitingApproval;
                    }
                    else
                    {
                        DurationUpdate newRec = new DurationUpdate
                        {
                            UPC = sUPC,
                            AwaitingApproval = bAwaitingApproval
                        };
                        pwaStagingEntities.DurationUpdates.Add(newRec);
                    }
                    pwaStagingEntities.SaveChanges();
                    sResult = bool.TrueString;
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile(ex);
                sResult += ex.Message;
            }

            return sResult;
        }
        #endregion

        #region SetActualsQueueRecord
        /// <summary>
        /// Queues actuals for a UPC with AddedDt set to now, so GetActualsQueues sees it due
        /// Variables.BusinessDaysToWait business days later. A processed row is reopened (the first
        /// match), and a UPC with no row gets a new one. A UPC whose rows are all still pending is
        /// left alone: the early return reports bool.TrueString, skips SaveChanges and keeps the
        /// earlier AddedDt.
        /// </summary>
        public static string SetActualsQueueRecord(string sUPC)
        {
            string sResult = null;
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.ActualsQueues.Any(o => o.UPC == sUPC && o.ProcessedDt != null))
                    {
                        ActualsQueue record = pwaStagingEntities.ActualsQueues.First(o => o.UPC == sUPC && o.ProcessedDt != null);
                        // Reopening restarts the wait from now and clears ProcessedDt and
                        // ErrorMessage, so the row is pending again.
                        record.AddedDt = DateTime.Now;
                        record.ProcessedDt = null;
                        record.ErrorMessage = string.Empty;
                    }
                    else if (!pwaStagingEntities.ActualsQueues.Any(o => o.UPC == sUPC))
                    {
                        // New rows get only UPC and AddedDt; ProcessedDt stays unset, which marks
                        // them pending.
                        ActualsQueue newRec = new ActualsQueue
                        {
                            UPC = sUPC,
                            AddedDt = DateTime.Now,
                        };
                        pwaStagingEntities.ActualsQueues.Add(newRec);
                    }
                    else
                        return bool.TrueString;

                    pwaStagingEntities.SaveChanges();
                    sResult = bool.TrueString;
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile("SetActualsQueueRecord:  Exception caught for UPC:  " + sUPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("SetActualsQueueRecord:  Exception caught for UPC:  " + sUPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult += ex.Message;
            }

            return sResult;
        }

        #endregion

        #region SetPublishQueueRecord
        /// <summary>
        /// Upserts the PublishQueues row for a UPC and publish type code. A UPC starting with - is
        /// accepted with bool.TrueString and no database work. On an existing row, a non-empty
        /// sInsertedDate restamps Inserted_Date with the current time. sProcessed_Date is parsed
        /// into Processed_Date, or clears it when empty, which makes the row pending again for
        /// AllowNormalPublish. A new row takes the parsed sInsertedDate, or now, and no
        /// Processed_Date.
        /// </summary>
        public static string SetPublishQueueRecord(string sUPC, string sInsertedDate, string sProcessed_Date, string sPublishTypeCode)
        {
            Logger.BeginLog("SetPublishQueueRecord", sUPC, "PublishTypeCode:  " + sPublishTypeCode);
            string sResult = null;

            // sUPC is used before the try, so a null UPC throws to the caller.
            if (sUPC.StartsWith("-"))
            {
                sResult = bool.TrueString;
            }
            else
            {
                try
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        //There should be one and only one record for UPC and PublishTypeCode pair.
                        bool bRecordExist = pwaStagingEntities.PublishQueues.Any(o => o.UPC == sUPC && o.PublishTypeCode == sPublishTypeCode);
                        if (bRecordExist)
                        {
                            var record = pwaStagingEntities.PublishQueues.First(o => o.UPC == sUPC && o.PublishTypeCode == sPublishTypeCode);
                            if (!string.IsNullOrEmpty(sInsertedDate))
                            {
                                record.Inserted_Date = DateTime.Now;
                            }
                            if (!string.IsNullOrEmpty(sProcessed_Date))
                            {
                                // Convert.ToDateTime parses with the current culture. Unparsable
                                // text throws, is logged, and the message is returned.
                                record.Processed_Date = Convert.ToDateTime(sProcessed_Date);
                            }
                            else
                            {
                                record.Processed_Date = null;
                            }
                            record.PublishTypeCode = sPublishTypeCode;
                        }
                        else
                        {
                            // An empty sInsertedDate falls back to now; any other text goes
                            // through the same culture-dependent parse.
                            DateTime dtInsertedDate = (string.IsNullOrEmpty(sInsertedDate)) ? DateTime.Now : Convert.ToDateTime(sInsertedDate);
                            PublishQueue newRec = new PublishQueue
                            {
                                UPC = sUPC,
                                Inserted_Date = dtInsertedDate,
                                PublishTypeCode = sPublishTypeCode
                            };
                            pwaStagingEntities.PublishQueues.Add(newRec);
                        }
                        pwaStagingEntities.SaveChanges();
                        sResult = bool.TrueString;
                    }
                }
                catch (EntityException ex)
                {
                    ErrorLog.LogToExceptionFile("SetPublishQueueRecord:  Exception caught for UPC:  " + sUPC + ".\n");
                    ErrorLog.LogToExceptionFile(ex);
                    sResult = ex.Message;
                }
                catch (Exception ex)
                {
                    ErrorLog.LogToExceptionFile("SetPublishQueueRecord:  Exception caught for UPC:  " + sUPC + ".\n");
                    ErrorLog.LogToExceptionFile(ex);
                    sResult += ex.Message;
                }
                finally
                {
                    Logger.EndLog("SetPublishQueueRecord", sUPC, "Results:  " + sResult);
                }
            }
            return sResult;
        }
        #endregion

        #region SetPublishQueueRecordByADO
        /// <summary>
        /// Writes the publish-queue entry by calling the stored procedure
        /// pwa.spSetPublishQueueRecord over a plain SqlConnection instead of Entity Framework. Only
        /// the UPC and publish type code are passed, and what the procedure writes is defined in
        /// the database. The PWAStagingDB connection string comes from the application
        /// configuration. It uses the same - prefix shortcut and the same result strings as
        /// SetPublishQueueRecord.
        /// </summary>
        public static string SetPublishQueueRecordByADO(string sUPC, string sPublishTypeCode)
        {
            Logger.BeginLog("SetPublishQueueRecord", sUPC, "PublishTypeCode:  " + sPublishTypeCode);
            string sResult = null;

            if (sUPC.StartsWith("-"))
            {
                sResult = bool.TrueString;
            }
            else
            {
                try
                {
                    // ConfigurationManager returns null for a missing entry, so ToString then
                    // throws NullReferenceException, which is caught and returned as a message.
                    var PWAStagingConnectionString = ConfigurationManager.ConnectionStrings["PWAStagingDB"].ToString();
                    using (SqlConnection con = new SqlConnection(PWAStagingConnectionString))
                    {
                        //Call the stored procedure in the staging database.
                        con.Open();
                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // The procedure and parameter names must match the database definition;
                        // both values go in as VarChar inputs.
                        cmd.CommandText = "pwa.spSetPublishQueueRecord";
                        cmd.Connection = con;

                        // Input parameter for the stored procedure.
                        SqlParameter upcPrm = new SqlParameter("@upc", System.Data.SqlDbType.VarChar);
                        upcPrm.Direction = System.Data.ParameterDirection.Input;
                        upcPrm.Value = sUPC;
                        cmd.Parameters.Add(upcPrm);

                        // Input parameter for the stored procedure.
                        SqlParameter publishTypeCodePrm = new SqlParameter("@publishTypecode", System.Data.SqlDbType.VarChar);
                        publishTypeCodePrm.Direction = System.Data.ParameterDirection.Input;
                        publishTypeCodePrm.Value = sPublishTypeCode;
                        cmd.Parameters.Add(publishTypeCodePrm);
                        // The entries before and after the call bracket it, so a log holding only
                        // the first shows that the procedure did not complete normally.
                        ErrorLog.LogToExceptionFile("SetBaselinesMethod: PublishProject - Before adding entry in Publish Queue table for UPC - " + sUPC);
                        cmd.ExecuteNonQuery();
                        ErrorLog.LogToExceptionFile("SetBaselinesMethod: PublishProject - Entry added in Publish Queue table for UPC - " + sUPC);
                        // Success is judged only by ExecuteNonQuery not throwing.
                        sResult = bool.TrueString;
                    }
                }
                catch (EntityException ex)
                {
                    ErrorLog.LogToExceptionFile("SetPublishQueueRecord:  Exception caught for UPC:  " + sUPC + ".\n");
                    ErrorLog.LogToExceptionFile(ex);
                    sResult = ex.Message;
                }
                catch (Exception ex)
                {
                    ErrorLog.LogToExceptionFile("SetPublishQueueRecord:  Exception caught for UPC:  " + sUPC + ".\n");
                    ErrorLog.LogToExceptionFile(ex);
                    sResult += ex.Message;
                }
                finally
                {
                    Logger.EndLog("SetPublishQueueRecord", sUPC, "Results:  " + sResult);
                }
            }
            return sResult;
        }
        #endregion

        #region SetReBaseLineUpdatesRecord
        /// <summary>
        /// Stores which baselines a UPC must redo. With bRebaseline true, each code in the list
        /// sets its flag: DA for design, FP for final and SS for scoping, and other codes are
        /// ignored. With bRebaseline false the list is not read and all three flags are written
        /// false, which clears an earlier request. The one row per UPC is overwritten whole, so
        /// codes missing from the list switch their flags off.
        /// </summary>
        public static string SetReBaseLineUpdatesRecord(string sUPC, bool bRebaseline, List<string> lRequiresRebaseline)
        {
            string sResult = null;
            bool bRequiresDesignRebaseline = false, bRequiresFinalRebaseline = false, bRequiresScopingRebaseline = false;

            try
            {
                if (bRebaseline == true)
                {
                    // Example: bRebaseline true with the list DA and XX gives design true, final
                    // false and scoping false.
                    foreach (string sRebaseline in lRequiresRebaseline)
                    {
                        switch (sRebaseline)
                        {
                            case "DA":
                                bRequiresDesignRebaseline = bRebaseline;
                                break;
                            case "FP":
                                bRequiresFinalRebaseline = bRebaseline;
                                break;
                            case "SS":
                                bRequiresScopingRebaseline = bRebaseline;
                                break;
                        }
                    }
                }

                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    //There should be one and only one record for UPC.
                    bool bRecordExist = pwaStagingEntities.ReBaseLineUpdates.Any(o => o.UPC == sUPC);
                    if (bRecordExist)
                    {
                        var record = pwaStagingEntities.ReBaseLineUpdates.First(o => o.UPC == sUPC);
                        record.RequiresDesignRebaseline = bRequiresDesignRebaseline;
                        record.RequiresFinalRebaseline = bRequiresFinalRebaseline;
                        record.RequiresScopingRebaseline = bRequiresScopingRebaseline;
                    }
                    else
                    {
                        ReBaseLineUpdate newRec = new ReBaseLineUpdate
                        {
                            UPC = sUPC,
                            RequiresDesignRebaseline = bRequiresDesignRebaseline,
                            RequiresFinalRebaseline = bRequiresFinalRebaseline,
                            RequiresScopingRebaseline = bRequiresScopingRebaseline
                        };
                        pwaStagingEntities.ReBaseLineUpdates.Add(newRec);
                    }
                    pwaStagingEntities.SaveChanges();
                    sResult = bool.TrueString;
                }
            }
            catch (EntityException ex)
            {
                sResult = "SetReBaseLineUpdatesRecord:  EntityException occurred for UPC: " + sUPC + ", ex.Message:  " + ex.Message;
                ErrorLog.LogToExceptionFile(sResult);
            }
            catch (Exception ex)
            {
                sResult += "SetReBaseLineUpdatesRecord:  Exception occurred for UPC: " + sUPC + ", ex.Message:  " + ex.Message;
                ErrorLog.LogToExceptionFile(sResult);
            }

            return sResult;
        }
        #endregion

        #region UpdateActualsQueue
        /// <summary>
        /// Writes a processing result onto the first ActualsQueues row for the UPC, pending or not.
        /// AddedDt and ErrorMessage are overwritten on every call. ProcessedDt is written only when
        /// it differs from DateTime.MinValue, which is the default of an ActualsInfo whose
        /// ProcessedDt was never set, so such a call leaves the row's processed state as it was.
        /// Returns bool.TrueString, a no-match message, or the exception message.
        /// </summary>
        public static string UpdateActualsQueue(ActualsInfo ActualsInfo)
        {
            string sResult = null;
            // Outside the try: a null UPC throws here, before anything is logged as an error.
            Logger.BeginLog("UpdateActualsQueue", ActualsInfo.UPC.ToString(), ActualsInfo.ProcessedDt.ToString());

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.ActualsQueues.Any(o => o.UPC == ActualsInfo.UPC))
                    {
                        ActualsQueue record = pwaStagingEntities.ActualsQueues.First(o => o.UPC == ActualsInfo.UPC);
                        record.AddedDt = ActualsInfo.AddedDt;
                        if (ActualsInfo.ProcessedDt != DateTime.MinValue)
                        {
                            record.ProcessedDt = ActualsInfo.ProcessedDt;
                        }
                        record.ErrorMessage = ActualsInfo.ErrorMessage;
                        pwaStagingEntities.SaveChanges();
                        sResult = bool.TrueString;
                    }
                    else
                    {
                        sResult = "Error UpdateActualsQueue:  No records found to match " + ActualsInfo.UPC;
                    }
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile("UpdateActualsQueue:  Exception caught for UPC:  " + ActualsInfo.UPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("UpdateActualsQueue:  Exception caught for UPC:  " + ActualsInfo.UPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            finally
            {
                Logger.EndLog("UpdateActualsQueue", 0, sResult);
            }

            return sResult;
        }
        #endregion

        #region UpdatePendingActualsQueueRecord
        /// <summary>
        /// Settles the pending actuals row for a UPC after a publish attempt. A successful publish
        /// (bCancel false) closes the row with the message Project Published. A cancellation closes
        /// it only when the reason starts with the Publish Pending: Proposed schedule changes have
        /// generated a text; other cancellations only record a message and leave the row pending.
        /// Reasons starting with Publish Pending: or Publishing Error: are cut at their first
        /// period.
        /// </summary>
        public static string UpdatePendingActualsQueueRecord(string sUPC, bool bCancel, string sCancelReason)
        {
            string sResult = null;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.ActualsQueues.Any(o => o.UPC == sUPC && o.ProcessedDt == null))
                    {
                        ActualsQueue record = pwaStagingEntities.ActualsQueues.First(o => o.UPC == sUPC && o.ProcessedDt == null);
                        // The || stops early when bCancel is false, so sCancelReason is not read
                        // and may be null. With bCancel true, a null reason throws and the
                        // exception message is returned.
                        if (bCancel.Equals(false) || (bCancel.Equals(true) && sCancelReason.StartsWith("Publish Pending:  Proposed schedule changes have generated a")))
                        {
                            record.ProcessedDt = DateTime.Now;
                        }

                        if (bCancel.Equals(false))
                        {
                            record.ErrorMessage = "Project Published.";
                        }
                        else if (sCancelReason.StartsWith("Publish Pending:") || sCancelReason.StartsWith("Publishing Error:"))
                        {
                            // Example: the reason Publishing Error: timeout. Retry later is stored
                            // as Publishing Error: timeout, and the row stays pending. A reason
                            // without a period is stored whole.
                            int iPeriod = sCancelReason.IndexOf('.');
                            record.ErrorMessage = iPeriod >= 0 ? sCancelReason.Substring(0, iPeriod) : sCancelReason;
                        }
                        else
                        {
                            // Any reason outside the two known prefixes is stored whole, or
                            // replaced by the default text when empty. It also sends an alert to
                            // Variables.ToAddress naming Variables.PwaUrl, and the row stays
                            // pending.
                            record.ErrorMessage = sCancelReason.Length > 0 ? sCancelReason : "Publish Canceled.  Unknown Reason.";
                            // We want to know when this default case occurrs so they email alert us.
                            Utilities.SendAlertEmail(Variables.ToAddress, "Error occurred in " + 
                                "DbUtilities.UpdatePendingActualsQueueRecord on " + Variables.PwaUrl, "Error : " + record.ErrorMessage + " for UPC:  " + sUPC);
                        }
                    }
                    else
                    {
                        // Returns before SaveChanges; with no pending row there is nothing to
                        // settle.
                        return "UpdatePendingActualsQueueRecord:  No pending records found that match UPC:  " + sUPC;
                    }
                    pwaStagingEntities.SaveChanges();
                    sResult = bool.TrueString;
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile("UpdatePendingActualsQueueRecord:  Exception caught for UPC:  " + sUPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("UpdatePendingActualsQueueRecord:  Exception caught for UPC:  " + sUPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult += ex.Message;
            }

            return sResult;
        }
        #endregion

        #region UpdatePWAProcessTemplateUpdate
        /// <summary>
        /// Records an outcome on the template-update row for the UPC and pool revision. Status
        /// Error or Complete stamps ProcessedDate; any other status only updates status, message
        /// and LastUpdateDate. Returns bool.TrueString, a no-match message, or the exception
        /// message.
        /// </summary>
        public static string UpdatePWAProcessTemplateUpdate(PWAProcessTemplateUpdateRecord pwaUpdateTemplate)
        {
            string sResult = null;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.PWAProcessTemplateUpdates.Any(o => o.UPC == pwaUpdateTemplate.UPC && o.PoolRevisionId == pwaUpdateTemplate.PoolRevisionId))
                    {
                        // Ordering by ProcessedDate != null puts false first, so an unprocessed
                        // row is updated in preference to a processed one. For example, with one
                        // completed and one pending row for the same pair, the pending row is
                        // chosen.
                        PWAProcessTemplateUpdate record = pwaStagingEntities.PWAProcessTemplateUpdates.OrderBy(o => o.ProcessedDate != null).First(o => o.UPC == pwaUpdateTemplate.UPC && o.PoolRevisionId == pwaUpdateTemplate.PoolRevisionId);
                        record.LastUpdateDate = DateTime.Now;
                        // ProcessStatus is read directly, so a null status throws here and the
                        // catch returns the exception message.
                        if (pwaUpdateTemplate.ProcessStatus.Equals("Error") || pwaUpdateTemplate.ProcessStatus.Equals("Complete"))
                        {
                            record.ProcessedDate = DateTime.Now;
                        }

                        record.ErrorMessage = pwaUpdateTemplate.ErrorMessage;
                        record.ProcessStatus = pwaUpdateTemplate.ProcessStatus;
                        pwaStagingEntities.SaveChanges();
                        sResult = bool.TrueString;
                    }
                    else
                    {
                        sResult = "Error PWAProcessTemplateUpdates :  No records found to match " + pwaUpdateTemplate.UPC;
                    }
                }
            }
            catch (EntityException ex)
            {
                ErrorLog.LogToExceptionFile("UpdatePWAProcessTemplateUpdate:  Exception caught for UPC:  " + pwaUpdateTemplate.UPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("UpdatePWAProcessTemplateUpdate:  Exception caught for UPC:  " + pwaUpdateTemplate.UPC);
                ErrorLog.LogToExceptionFile(ex);
                sResult = ex.Message;
            }

            return sResult;
        }
        #endregion

        #region InsertIntoPWARUMS

        /// <summary>
        /// Records actual begin dates for activity codes 60P and 60T of a UPC in PWAScheduleRUMS,
        /// treating DateTime.MinValue as no date, in which case that code is skipped. For each date
        /// supplied, an unprocessed row for the code has its Actual_Begin_Date replaced; otherwise
        /// a new row is added. Both changes go through one SaveChanges, which Entity Framework runs
        /// in one transaction, so they are written together or not at all. Failures are only
        /// logged.
        /// </summary>
        public static void InsertIntoPWARUMS(string upc, DateTime dt60P, DateTime dt60t)
        {
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if(dt60P!= DateTime.MinValue)
                    {
                    bool bRecordExist = pwaStagingEntities.PWAScheduleRUMS.Any(o =>
                    o.UPC.Equals(upc) && o.Activity_Code.Equals("60P") && o.Processed_Date == null);
                    if (bRecordExist)
                        {
                            var record = pwaStagingEntities.PWAScheduleRUMS.Where(o =>
                            o.UPC.Equals(upc) && o.Activity_Code.Equals("60P") && o.Processed_Date == null).First();
                            record.Actual_Begin_Date = dt60P;
                        }
                        else
                        {
                            // New rows start with ToBeProcessed 1 and Created_User PWA; an update
                            // to an existing row leaves those columns as they were.
                            PWAScheduleRUM schedule = new PWAScheduleRUM
                            {
                                Activity_Code = "60P",
                                UPC = upc,
                                Actual_Begin_Date = dt60P,
                                Created_Date = DateTime.Now,
                                ToBeProcessed = 1,
                                Created_User = "PWA"
                            };
                            pwaStagingEntities.PWAScheduleRUMS.Add(schedule);
                        }
                    }
                    // Handled independently of the 60P date, so either date can be given alone.
                    if (dt60t != DateTime.MinValue)
                    {
                        bool bRecordExist = pwaStagingEntities.PWAScheduleRUMS.Any(o =>
                        o.UPC.Equals(upc) && o.Activity_Code.Equals("60T") && o.Processed_Date == null);
                        if (bRecordExist)
                        {
                            var record = pwaStagingEntities.PWAScheduleRUMS.Where(o =>
                            o.UPC.Equals(upc) && o.Activity_Code.Equals("60T") && o.Processed_Date == null).First();
                            record.Actual_Begin_Date = dt60t;

                        }
                        else
                        {
                            PWAScheduleRUM schedule = new PWAScheduleRUM
                            {
                                Activity_Code = "60T",
                                UPC = upc,
                                Actual_Begin_Date = dt60t,
                                Created_Date = DateTime.Now,
                                ToBeProcessed = 1,
                                Created_User = "PWA"
                            };
                            pwaStagingEntities.PWAScheduleRUMS.Add(schedule);
                        }
                    }
                    pwaStagingEntities.SaveChanges();
                }
            }
            catch(Exception ex)
            {
                ErrorLog.LogToExceptionFile("Error in InsertIntoPWARUMS" + upc + ex.Message);
            }

        }

        #endregion

        #region UpdateSetBaseLineRecord
        /// <summary>
        /// Writes a status change for one SetBaseLines row, chosen by SetbaseLineId, inside a
        /// database transaction. The write happens only when the row's stored ProcessStatus still
        /// equals sCurrentProcessStatus, the status the caller read. A mismatch throws
        /// RECORDCONFLICT, which is rolled back and returned as the UPC followed by that text.
        /// Other failures are rolled back, logged and emailed. An id that matches no row changes
        /// nothing and still returns bool.TrueString.
        /// </summary>
        public static string UpdateSetBaseLineRecord(SetBaseLineInfo setBaselineInfo, string sCurrentProcessStatus)
        {
            Logger.BeginLog("UpdateSetBaseLineRecord", setBaselineInfo.UPC, setBaselineInfo.UPC + " - " + setBaselineInfo.BaselineTypeCode + " - " + setBaselineInfo.ProcessStatus);
            string sResult = bool.TrueString;
            string sDBProcessStatus = string.Empty;

            // Null and empty are both turned into empty here and for the stored value, so a row
            // with a null status matches a caller that read null or empty.
            sCurrentProcessStatus = string.IsNullOrEmpty(sCurrentProcessStatus)? string.Empty : sCurrentProcessStatus;

            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    using (var ts = pwaStagingEntities.Database.BeginTransaction())
                    {
                        try
                        {
                            // The existence check, the status check and the save all run inside
                            // the transaction opened above; Commit follows only after SaveChanges
                            // succeeds.
                            if (pwaStagingEntities.SetBaseLines.Any(o => o.SetBaseLine_Id == setBaselineInfo.SetbaseLineId))
                            {
                                var record = pwaStagingEntities.SetBaseLines.First(o => o.SetBaseLine_Id == setBaselineInfo.SetbaseLineId);
                                if (record != null)
                                {
                                    sDBProcessStatus = string.IsNullOrEmpty(record.ProcessStatus) ? string.Empty : record.ProcessStatus;
                                    ErrorLog.LogToExceptionFile("NewProcessStatus - " + sDBProcessStatus);
                                    ErrorLog.LogToExceptionFile("CurrentProcessStatus - " + sCurrentProcessStatus);
                                    // Example: a worker read an empty status, and another worker
                                    // has since set InProgress. InProgress differs from empty, so
                                    // this worker gets a conflict instead of claiming the row
                                    // twice.
                                    if (sDBProcessStatus.Equals(sCurrentProcessStatus))
                                    {
                                        record.ProcessStatus = setBaselineInfo.ProcessStatus;

                                        // ProcessedDate and ErrorMessage are written only when
                                        // supplied, so a claim to InProgress leaves the stored
                                        // date and message as they are.
                                        if (setBaselineInfo.ProcessedDate != null)
                                            record.Processed_Date = setBaselineInfo.ProcessedDate;
                                        if (!string.IsNullOrEmpty(setBaselineInfo.ErrorMessage))
                                            record.ErrorMessage = setBaselineInfo.ErrorMessage;
                                        record.Last_Update_Date = DateTime.Now;
                                    }
                                    else
                                    {
                                        ErrorLog.LogToExceptionFile(setBaselineInfo.UPC + " - " + RECORDCONFLICT);
                                        // A plain Exception, so the EntityException handler does
                                        // not catch it and the general handler below turns it into
                                        // the conflict result.
                                        throw new Exception(RECORDCONFLICT);
                                    }
                                }
                                pwaStagingEntities.SaveChanges();
                            }

                            // Also reached when no row had the id, which is why that case returns
                            // bool.TrueString.
                            ts.Commit();
                        }
                        catch (EntityException ex)
                        {
                            ErrorLog.LogToExceptionFile("Error in Updating the Setbaseline record for -" + setBaselineInfo.UPC + ". Rolling Back to previous state.");

                            // Only an exception whose message equals RECORDCONFLICT is reported as
                            // a conflict; any other failure also sends an email.
                            if (ex.Message.Equals(RECORDCONFLICT))
                            {
                                sResult = setBaselineInfo.UPC + RECORDCONFLICT;
                                ErrorLog.LogToExceptionFile(sResult);
                            }
                            else
                            {
                                sResult = "Error in Updating the Setbaseline record for -" + setBaselineInfo.UPC + ". Rolling Back to previous state. PLease check ErrorLog for more details. ";
                                Utilities.SendEmail(sResult, "RALDEVEX.SetBaselines", setBaselineInfo.UPC);
                                ErrorLog.LogToExceptionFile((ex.InnerException ?? ex).Message);
                            }
                            ts.Rollback();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.LogToExceptionFile("Error in Updating the Setbaseline record for -" + setBaselineInfo.UPC + ". Rolling Back to previous state.");

                            if (ex.Message.Equals(RECORDCONFLICT))
                            {
                                sResult = setBaselineInfo.UPC + RECORDCONFLICT;
                                ErrorLog.LogToExceptionFile(sResult);
                            }
                            else
                            {
                                sResult = "Error in Updating the Setbaseline record for -" + setBaselineInfo.UPC + ". Rolling Back to previous state. PLease check ErrorLog for more details. ";
                                Utilities.SendEmail(sResult, "RALDEVEX.SetBaselines", setBaselineInfo.UPC);
                                ErrorLog.LogToExceptionFile((ex.InnerException ?? ex).Message);
                            }
                            ts.Rollback();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the context or transaction cannot be created, or when a rollback
                // itself fails.
                sResult = "Error in Updating Baseline Record for UPC - " + setBaselineInfo.UPC + (ex.InnerException ?? ex).Message;
                ErrorLog.LogToExceptionFile("Error in Updating the Setbaseline record for -" + setBaselineInfo.UPC);
                ErrorLog.LogToExceptionFile((ex.InnerException ?? ex).Message);
                Utilities.SendEmail(sResult, "RALDEVEX.SetBaselines", setBaselineInfo.UPC);
            }
            finally
            {
                Logger.EndLog("UpdateSetBaseLineRecord", setBaselineInfo.UPC, setBaselineInfo.UPC + " - " + setBaselineInfo.BaselineTypeCode + " - " + setBaselineInfo.ProcessStatus);
            }
            return sResult;
        }
        #endregion

        #region ClearSetBaseLineQueue
        /// <summary>
        /// Releases set-baseline rows stuck InProgress. An unprocessed InProgress row whose
        /// Last_Update_Date is at or before now plus Variables.InProgressQueueWaitTime hours loses
        /// its status, message and update date and gets a fresh Inserted_Date. It is then no longer
        /// InProgress and sits at the back of the oldest-first order. Rows with no Last_Update_Date
        /// never meet the cutoff, because a null comparison fails in both C# and SQL.
        /// </summary>
        public static void ClearSetBaseLineQueue()
        {
            Logger.BeginLog("ClearSetBaseLineQueue", 0, "");
            bool bRecords;
            // Computed once before the query. With a setting of -2 the cutoff is two hours ago, so
            // only rows untouched for at least two hours are released; a positive setting puts the
            // cutoff in the future and releases every InProgress row with an update date.
            DateTime dtRetryThreshold = DateTime.Now.AddHours(Variables.InProgressQueueWaitTime);
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    bRecords = pwaStagingEntities.SetBaseLines.Any(o => o.ProcessStatus.Equals("InProgress") && o.Last_Update_Date <= dtRetryThreshold && o.Processed_Date == null);
                    if (bRecords)
                    {
                        var record = pwaStagingEntities.SetBaseLines.Where(o => o.ProcessStatus.Equals("InProgress") && o.Last_Update_Date <= dtRetryThreshold && o.Processed_Date == null);
                        foreach (SetBaseLine rec in record)
                        {
                            ErrorLog.LogToExceptionFile("ClearSetBaseLineQueue - " + rec.SetBaseLine_Id.ToString() + " - " + rec.UPC.ToString());
                            rec.Last_Update_Date = null;
                            rec.ErrorMessage = null;
                            rec.ProcessStatus = null;
                            // The fresh Inserted_Date sends released rows behind the requests
                            // already waiting.
                            rec.Inserted_Date = DateTime.Now;
                        }
                    }
                    // Runs even when nothing matched; with no tracked changes it writes nothing.
                    pwaStagingEntities.SaveChanges();
                }
            }
            catch (Exception ex) { ErrorLog.LogToExceptionFile(ex); }
            Logger.EndLog("ClearSetBaseLineQueue", 0, "");
        }

        #endregion

        #region GetErrorPOLMigrationRecords
        /// <summary>
        /// The POL counterpart of GetErrorMigrationRecords, over POLMigrationQueues rows whose
        /// MigrationStatus is Error. Returns an empty list when there are none and null on failure.
        /// </summary>
        public static List<POLMigration> GetErrorPOLMigrationRecords()
        {
            List<POLMigration> polMigrationErrorList = new List<POLMigration>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.POLMigrationQueues.Any(o => o.MigrationStatus.Equals("Error")))
                    {

                        var records = pwaStagingEntities.POLMigrationQueues.Where(o => o.MigrationStatus.Equals("Error"));
                        foreach (POLMigrationQueue rec in records)
                        {
                            POLMigration polMigrationError = new POLMigration();
                            polMigrationError.UPC = rec.UPC;
                            polMigrationError.MigrationStatus = rec.MigrationStatus;
                            polMigrationError.InsertedDate = rec.Inserted_Date;
                            polMigrationError.ProcessedDate = rec.Processed_Date;
                            polMigrationError.ReadyToMigrate = rec.ReadyToMigrate;
                            polMigrationErrorList.Add(polMigrationError);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetErrorMigrationRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                polMigrationErrorList = null;
            }

            return polMigrationErrorList;
        }
        #endregion

        #region GetProcessedPOLRecords
        /// <summary>
        /// The POL counterpart of GetProcessedRecords. With bPMO false it returns every row with
        /// Last_Update_Date set and does not use t. With bPMO true it returns rows processed
        /// strictly after t whose MigrationStatus is Complete. There is no Not ready for Migration
        /// case here. Returns null on failure.
        /// </summary>
        public static List<POLMigration> GetProcessedPOLRecords(DateTime t, bool bPMO)
        {
            List<POLMigration> migrationProcessedList = new List<POLMigration>();
            try
            {

                DateTime today = t;
                if (!bPMO)
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        if (pwaStagingEntities.POLMigrationQueues.Any(o => o.Last_Update_Date != null))
                        {

                            var records = pwaStagingEntities.POLMigrationQueues.Where(o => o.Last_Update_Date != null);
                            foreach (POLMigrationQueue rec in records)
                            {
                                POLMigration polMigrationProcessed = new POLMigration();
                                polMigrationProcessed.UPC = rec.UPC;
                                polMigrationProcessed.MigrationStatus = rec.MigrationStatus;
                                polMigrationProcessed.InsertedDate = rec.Inserted_Date;
                                polMigrationProcessed.ProcessedDate = rec.Processed_Date;
                                polMigrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                                polMigrationProcessed.Error = rec.ErrorMessage;
                                migrationProcessedList.Add(polMigrationProcessed);
                            }

                        }
                    }
                }
                else
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        if (pwaStagingEntities.POLMigrationQueues.Any(o => o.Processed_Date > today))
                        {

                            var records = pwaStagingEntities.POLMigrationQueues.Where(o => o.Processed_Date > today &&
                            o.MigrationStatus.Equals("Complete"));
                            foreach (POLMigrationQueue rec in records)
                            {
                                POLMigration polMigrationProcessed = new POLMigration();
                                polMigrationProcessed.UPC = rec.UPC;
                                polMigrationProcessed.MigrationStatus = rec.MigrationStatus;
                                polMigrationProcessed.InsertedDate = rec.Inserted_Date;
                                polMigrationProcessed.ProcessedDate = rec.Processed_Date;
                                polMigrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                                polMigrationProcessed.Error = rec.ErrorMessage;
                                migrationProcessedList.Add(polMigrationProcessed);
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetProcessedRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                migrationProcessedList = null;
            }

            return migrationProcessedList;
        }
        #endregion

        #region GetMigratedPOLRecords
        /// <summary>
        /// Returns every processed POL migration row with its ValidationSuccess, the field
        /// IsMigratedToPSSE tests for the value 1.
        /// </summary>
        public static List<POLMigration> GetMigratedPOLRecords()
        {
            List<POLMigration> migrationProcessedList = new List<POLMigration>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.POLMigrationQueues.Any(o => o.Processed_Date != null))
                    {

                        var records = pwaStagingEntities.POLMigrationQueues.Where(o => o.Processed_Date != null);
                        foreach (POLMigrationQueue rec in records)
                        {
                            POLMigration polMigrationProcessed = new POLMigration();
                            polMigrationProcessed.UPC = rec.UPC;
                            polMigrationProcessed.MigrationStatus = rec.MigrationStatus;
                            polMigrationProcessed.InsertedDate = rec.Inserted_Date;
                            polMigrationProcessed.ProcessedDate = rec.Processed_Date;
                            polMigrationProcessed.ReadyToMigrate = rec.ReadyToMigrate;
                            polMigrationProcessed.Error = rec.ErrorMessage;
                            polMigrationProcessed.ValidationSuccess = rec.ValidationSuccess;
                            migrationProcessedList.Add(polMigrationProcessed);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetProcessedRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                migrationProcessedList = null;
            }

            return migrationProcessedList;
        }
        #endregion

        #region GetPendingMigrationPOLRecords
        /// <summary>
        /// Pending means MigrationStatus null or no Processed_Date. UpdatePOLMigrationRecord stamps
        /// Processed_Date on every update, so a row leaves this list after its first update unless
        /// its status is set back to null.
        /// </summary>
        public static List<POLMigration> GetPendingMigrationPOLRecords()
        {
            List<POLMigration> pendingPOLMigrationList = new List<POLMigration>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {

                    if (pwaStagingEntities.POLMigrationQueues.Any(o => o.MigrationStatus == null || o.Processed_Date == null))
                    {
                        var pending = pwaStagingEntities.POLMigrationQueues.Where(o => o.MigrationStatus == null || o.Processed_Date == null);
                        foreach (POLMigrationQueue rec in pending)
                        {
                            POLMigration polMigration = new POLMigration();
                            polMigration.UPC = rec.UPC;
                            polMigration.MigrationStatus = rec.MigrationStatus;
                            polMigration.InsertedDate = rec.Inserted_Date;
                            polMigration.ProcessedDate = rec.Processed_Date;
                            polMigration.ReadyToMigrate = rec.ReadyToMigrate;
                            pendingPOLMigrationList.Add(polMigration);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPendingMigrationRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                pendingPOLMigrationList = null;
            }

            return pendingPOLMigrationList;
        }
        #endregion

        #region GetPOLMigrationRecord
        /// <summary>
        /// Copies the first POL migration row for the UPC, or returns an empty POLMigration with
        /// UPC 0 and no ProcessedDate when there is none. Unlike the other readers, it rethrows a
        /// failure as a new Exception carrying only the message, so IsMigratedToPSSE and
        /// IsMIgrationToPSSEPending fail as well.
        /// </summary>
        public static POLMigration GetPOLMigrationRecord(int UPC)
        {
            POLMigration polMigration = new POLMigration();
            try
            {

                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.POLMigrationQueues.Any(o => o.UPC == UPC))
                    {
                        var record = pwaStagingEntities.POLMigrationQueues.Where(o => o.UPC == UPC).FirstOrDefault();
                        polMigration.UPC = record.UPC;
                        polMigration.MigrationStatus = record.MigrationStatus;
                        polMigration.InsertedDate = record.Inserted_Date;
                        polMigration.ProcessedDate = record.Processed_Date;
                        polMigration.LastUpdateDate = record.Last_Update_Date;
                        polMigration.Error = record.ErrorMessage;
                        polMigration.ReadyToMigrate = record.ReadyToMigrate;
                        polMigration.ValidationSuccess = record.ValidationSuccess;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPOLMigrationRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                throw new Exception(ex.Message);
            }

            return polMigration;
        }

        #endregion

        #region UpdatePOLMigration Record

        /// <summary>
        /// Writes a POL migration outcome to the first row for pm.UPC and stamps both
        /// Processed_Date and Last_Update_Date with now, whatever the status. A missing row is
        /// ignored, and failures are only logged.
        /// </summary>
        public static void UpdatePOLMigrationRecord(POLMigration pm)
        {
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.POLMigrationQueues.Any(o => o.UPC == pm.UPC))
                    {
                        var record = pwaStagingEntities.POLMigrationQueues.Where(o => o.UPC == pm.UPC).First();
                        record.Last_Update_Date = DateTime.Now;
                        record.MigrationStatus = pm.MigrationStatus;
                        record.ReadyToMigrate = pm.ReadyToMigrate;
                        record.ErrorMessage = pm.Error;
                        record.Processed_Date = DateTime.Now;
                        record.ValidationSuccess = pm.ValidationSuccess;
                        pwaStagingEntities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.UpdatePOLMigrationRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
        }
        #endregion

        #region IsMigratedToPSSE
        /// <summary>
        /// True only when the POL migration record has ValidationSuccess 1 and a ProcessedDate. A
        /// missing row yields the empty object, which fails both tests.
        /// </summary>
        public static bool IsMigratedToPSSE(string UPC)
        {
            bool bResult = false;

            // Convert.ToInt32 runs outside any try, so non-numeric text, like a read failure
            // rethrown by GetPOLMigrationRecord, reaches the caller.
            POLMigration pm = GetPOLMigrationRecord(Convert.ToInt32(UPC));
            if (pm != null && pm.ValidationSuccess == 1 && pm.ProcessedDate.HasValue)
            {
                bResult = true;
            }


            return bResult;
        }
        #endregion

        #region IsMIgrationToPSSEPending
        /// <summary>
        /// True when the POL migration record read for the UPC has no ProcessedDate. Conversion
        /// errors and read failures reach the caller, since neither call here is wrapped in a try.
        /// </summary>
        public static bool IsMIgrationToPSSEPending(string UPC)
        {
            bool bResult = false;

            POLMigration pm = GetPOLMigrationRecord(Convert.ToInt32(UPC));
            if (pm == null)
                return false;

            if (!pm.ProcessedDate.HasValue)
            {
                bResult = true;
            }


            return bResult;
        }
        #endregion

        #region InsertPOLQueue

        /// <summary>
        /// Adds a POL publish request unless the UPC already has an unprocessed one, so repeated
        /// calls while a request waits add nothing. InsertedDate holds only the date part, and
        /// RevisionID, PublishTypeCode and UserName come from pa. Failures are only logged.
        /// </summary>
        public static void InsertPOLQueue(POLQueue pa)
        {
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (!pwaStagingEntities.POLPublishQueues.Any(o => o.UPC == pa.UPC && o.Processed_Date == null))
                    {
                        POLPublishQueue newRec = new POLPublishQueue();
                        newRec.UPC = pa.UPC;
                        newRec.Inserted_Date = DateTime.Now.Date;
                        newRec.RevisionID = pa.RevisionID;
                        newRec.PublishTypeCode = pa.PublishTypeCode;
                        newRec.UserName = pa.UserName;
                        pwaStagingEntities.POLPublishQueues.Add(newRec);
                        pwaStagingEntities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("InsertPOLQueue:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
        }
        #endregion

        #region GetPendingPOLPublishqueue
        /// <summary>
        /// Lists POL publish rows that have no Processed_Date or an empty ProcessStatus, so a
        /// processed row whose status was never set still appears. Returns an empty list when there
        /// are none and null on failure.
        /// </summary>
        public static List<POLQueue> GetPendingPOLPublishqueue()
        {
            List<POLQueue> pendingPOLQueueList = new List<POLQueue>();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {

                    if (pwaStagingEntities.POLPublishQueues.Any(o => o.Processed_Date == null || string.IsNullOrEmpty(o.ProcessStatus)))
                    {
                        var pending = pwaStagingEntities.POLPublishQueues.Where(o => o.Processed_Date == null || string.IsNullOrEmpty(o.ProcessStatus));
                        foreach (POLPublishQueue rec in pending)
                        {
                            POLQueue polQueue = new POLQueue();
                            polQueue.UPC = rec.UPC;
                            polQueue.PublishTypeCode = rec.PublishTypeCode;
                            polQueue.InsertedDate = rec.Inserted_Date;
                            polQueue.ProcessedDate = rec.Processed_Date;
                            polQueue.UserName = rec.UserName;
                            polQueue.RevisionID = rec.RevisionID;
                            pendingPOLQueueList.Add(polQueue);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPendingMigrationRecords:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
                pendingPOLQueueList = null;
            }

            return pendingPOLQueueList;
        }
        #endregion

        #region GetPOLPublishQueueRecord
        /// <summary>
        /// Copies the first POL publish row for the UPC, processed or not. A missing row or a
        /// failure gives an empty POLQueue with UPC 0.
        /// </summary>
        public static POLQueue GetPOLPublishQueueRecord(int UPC)
        {
            POLQueue polQueue = new POLQueue();
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.POLPublishQueues.Any(o => o.UPC == UPC))
                    {
                        var record = pwaStagingEntities.POLPublishQueues.Where(o => o.UPC == UPC).First();
                        polQueue.UPC = record.UPC;
                        polQueue.PublishTypeCode = record.PublishTypeCode;
                        polQueue.InsertedDate = record.Inserted_Date;
                        polQueue.ProcessedDate = record.Processed_Date;
                        polQueue.UserName = record.UserName;
                        polQueue.ProcessStatus = record.ProcessStatus;
                        polQueue.RevisionID = record.RevisionID;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.GetPOLPublishQueueRecord:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }

            return polQueue;
        }
        #endregion

        #region UpdatePOLPublishQueue

        /// <summary>
        /// Writes an outcome on the unprocessed POL publish row that matches the UPC and publish
        /// type code. Processed_Date is copied from pm, so a null ProcessedDate records status and
        /// message but leaves the row pending. When no pending row matches, nothing is written.
        /// </summary>
        public static void UpdatePOLPublishQueue(POLQueue pm)
        {
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    if (pwaStagingEntities.POLPublishQueues.Any(o => o.UPC == pm.UPC && o.PublishTypeCode.Equals(pm.PublishTypeCode) && o.Processed_Date==null))
                    {
                        var record = pwaStagingEntities.POLPublishQueues.Where(o => o.UPC == pm.UPC && o.PublishTypeCode.Equals(pm.PublishTypeCode) && o.Processed_Date==null).First();
                        record.Processed_Date = pm.ProcessedDate;
                        record.ErrorMessage = pm.ErrorMessage;
                        record.ProcessStatus = pm.ProcessStatus;
                        pwaStagingEntities.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.LogToExceptionFile("PWAStagingDataAccess.DBUtilities.UpdatePOLPublishQueue:  Failed.\n");
                ErrorLog.LogToExceptionFile(ex);
            }
        }
        #endregion

        #region GetNextPOLQueueRecord
        /// <summary>
        /// Returns the oldest pending set baseline record and marks it in progress
        /// </summary>
        public static SetBaseLineInfo GetNextPOLQueueRecord()
        {
            // Runs the same selection and claim steps as GetNextSetBaselineRecord: the same
            // SetBaseLines table, the same two tiers and status checks, the same InProgress claim
            // through UpdateSetBaseLineRecord, and up to three passes. Only the names written to
            // the logs differ, so the comments on that method apply here step for step.
            Logger.BeginLog("GetNextPOLQueueRecord", "0", "");
            SetBaseLineInfo sbInfo = new SetBaseLineInfo();
            string sRecordUpdated = bool.FalseString;
            string sCurrentProcessStatus = string.Empty;
            bool bRecordFound = false, bRetryprocess = false;
            string sExcludeUPC = string.Empty;
            try
            {
                int iRetryCount = -1;

                do
                {
                    using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                    {
                        if (!bRetryprocess)
                        {
                            var setBaseLine = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null && o.ProcessStatus != "InProgress"
                     && o.ProcessStatus != "Error");
                            if (setBaseLine.Count() > 0)
                            {
                                SetBaseLine sbLine = setBaseLine.OrderBy(x => x.Inserted_Date).FirstOrDefault();
                                sbInfo.BaselineTypeCode = sbLine.BaseLineTypeCode;
                                sbInfo.ErrorMessage = string.Empty;
                                sbInfo.SetbaseLineId = sbLine.SetBaseLine_Id;
                                sExcludeUPC = sbInfo.UPC = sbLine.UPC;
                                sCurrentProcessStatus = sbLine.ProcessStatus;
                            }
                            else
                            {
                                //Retry on errors.
                                setBaseLine = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null && o.ProcessStatus.Equals("Error"));
                                if (setBaseLine.Count() > 0)
                                {
                                    SetBaseLine sbLine = setBaseLine.OrderBy(x => x.Inserted_Date).FirstOrDefault();
                                    sbInfo.BaselineTypeCode = sbLine.BaseLineTypeCode;
                                    sbInfo.ErrorMessage = string.Empty;
                                    sbInfo.SetbaseLineId = sbLine.SetBaseLine_Id;
                                    sExcludeUPC = sbInfo.UPC = sbLine.UPC;
                                    sCurrentProcessStatus = sbLine.ProcessStatus;
                                }
                            }
                        }
                        else
                        {
                            sbInfo = GetNextSetBaselineRecordExcludeUPC(sExcludeUPC);
                            sCurrentProcessStatus = sbInfo.ProcessStatus;
                        }
                    }
                    //If we find a record lets update the record status to "InProgress" and resend it to the agent to process.  
                    if (!string.IsNullOrEmpty(sbInfo.UPC))
                    {
                        bRecordFound = bRetryprocess = IsSetbaselinesInProgress(sbInfo.UPC);

                        //Sometimes, two process will pick the same UPC to process. In that case we wait to let other process to finish processing.
                        if (!bRecordFound)
                        {
                            sbInfo.ProcessStatus = "InProgress";
                            //Update "InProgress" in the status
                            sRecordUpdated = UpdateSetBaseLineRecord(sbInfo, sCurrentProcessStatus);
                            if (sRecordUpdated.Contains(RECORDCONFLICT))
                            {
                                System.Threading.Thread.Sleep(Variables.ThreadWaitInMS);
                                bRetryprocess = true;
                                bRecordFound = true;
                            }
                            else
                                bRetryprocess = false;
                        }

                    }
                }
                while (bRecordFound == true && iRetryCount++ < 1);
                sbInfo.Results = sRecordUpdated;
                //If we didn't update any records.
                if (!sRecordUpdated.Equals(bool.TrueString))
                {
                    sbInfo.UPC = string.Empty;
                }

            }
            catch (Exception ex)
            {
                sbInfo.Results = "Error in GetNextPOLQueueRecord - " + ex.InnerException?.ToString();
                ErrorLog.LogToExceptionFile("Error in GetNextPOLQueueRecord - " + ex.InnerException?.ToString());
            }
            Logger.EndLog("GetNextPOLQueueRecord", sbInfo.UPC, "PublishType - " + sbInfo.BaselineTypeCode);
            return sbInfo;
        }
        #endregion

        #region CleanPWAQueue

        /// <summary>
        /// Resets work for a UPC. CleanSBQueue first clears the status of every unprocessed
        /// set-baseline row for all projects. Then every archival row for this UPC loses its
        /// ErrorMessage, ProcessedDate and ProcessStatus, which makes it pending again for
        /// GetPendingArchivalRecords and IsArchivalPending. The UPC is parsed only after
        /// CleanSBQueue has run, so a non-numeric UPC still resets the set-baseline rows before the
        /// failure is logged.
        /// </summary>
        public static void CleanPWAQueue(string sUPC)
        {
            Logger.BeginLog("CleanPWAQueue", 0, "");
            int iupc = 0;
            try
            {
                CleanSBQueue();
                iupc = Convert.ToInt32(sUPC);
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    // Every archival row for the UPC is reset, not only the newest.
                    var records = pwaStagingEntities.PWAProcessArchivals.Where(o => o.UPC == iupc);
                    foreach (var record in records)
                    {
                        record.ErrorMessage = null;
                        record.ProcessedDate = null;
                        record.ProcessStatus = null;
                    }
                    pwaStagingEntities.SaveChanges();
                }
            }
            catch (Exception ex) { ErrorLog.LogToExceptionFile(ex); }
            Logger.EndLog("CleanPWAQueue", 0, "");
        }

        /// <summary>
        /// Clears ProcessStatus on every SetBaseLines row without a Processed_Date, across all
        /// projects, so rows marked InProgress or Error become plain pending rows again.
        /// Inserted_Date is kept, so the queue order does not change. Rows a worker has claimed are
        /// released too, and IsSetbaselinesInProgress stops reporting them.
        /// </summary>
        public static void CleanSBQueue( )
        {
            Logger.BeginLog("CleanSBQueue", 0, "");
            try
            {
                using (PWAStaging_Entities pwaStagingEntities = new PWAStaging_Entities())
                {
                    // The filter ignores UPC, so this touches the whole set-baseline queue.
                    var records = pwaStagingEntities.SetBaseLines.Where(o => o.Processed_Date == null);
                    foreach (var record in records)
                    {
                        record.ProcessStatus = null;
                        record.Processed_Date = null;
                    }
                    pwaStagingEntities.SaveChanges();
                }
            }
            catch (Exception ex) { ErrorLog.LogToExceptionFile(ex); }
            Logger.EndLog("CleanSBQueue", 0, "");
        }
        #endregion


        #endregion

        #endregion

        #region Extra Classes
        /// <summary>
        /// Carries one actuals queue row between GetActualsQueues, GetRevisionsToPublish and
        /// UpdateActualsQueue. Its dates are not nullable, so an unset ProcessedDt holds
        /// DateTime.MinValue, which UpdateActualsQueue reads as no processed date given.
        /// </summary>
        public class ActualsInfo
        {
            private int iQueueActuals_Id;
            private string sUPC;
            private DateTime dtAddedDt;
            private DateTime dtProcessedDt;
            private string sErrorMessage;

            public int ActualsQueue_Id
            {
                get
                {
                    return iQueueActuals_Id;
                }
                set
                {
                    iQueueActuals_Id = value;
                }
            }

            public string UPC
            {
                get
                {
                    return sUPC;
                }
                set
                {
                    sUPC = value;
                }
            }

            public DateTime AddedDt
            {
                get
                {
                    return dtAddedDt;
                }
                set
                {
                    dtAddedDt = value;
                }
            }

            public DateTime ProcessedDt
            {
                get
                {
                    return dtProcessedDt;
                }
                set
                {
                    dtProcessedDt = value;
                }
            }

            public string ErrorMessage
            {
                get
                {
                    return sErrorMessage;
                }
                set
                {
                    sErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// Plain copy of a PoolPWAMigrations row, used by the migration readers and by
        /// UpdateMigrationRecord. Error corresponds to ErrorMessage and PostValidationMessage to
        /// PostMigrationValidationMessage.
        /// </summary>
        public class PwaMigration
        {
            public int UPC
            {
                get;
                set;
            }

            public DateTime? InsertedDate
            {
                get;
                set;
            }

            public DateTime? ProcessedDate
            {
                get;
                set;
            }

            public string MigrationStep
            {
                get;
                set;
            }

            public string Status
            {
                get;
                set;
            }

            public int? ReadyToMigrate
            {
                get;
                set;
            }

            public int? Phase
            {
                get;
                set;
            }

            public string Error
            {
                get;
                set;
            }

            public int? ValidationSuccess
            {
                get;
                set;
            }

            public string PostValidationMessage
            {
                get;
                set;
            }

            /// <summary>
            /// UPC 0 marks an empty result from GetMigrationRecord, and the empty MigrationStep
            /// lets UpdateMigrationRecord call Equals on a fresh object without throwing.
            /// </summary>
            public PwaMigration()
            {
                MigrationStep = string.Empty;
                UPC = 0;
            }
        }

        /// <summary>
        /// Plain copy of a POLMigrationQueues row; LastUpdateDate is filled only by
        /// GetPOLMigrationRecord.
        /// </summary>
        public class POLMigration
        {
            public int UPC
            {
                get;
                set;
            }

            public DateTime? InsertedDate
            {
                get;
                set;
            }

            public DateTime? ProcessedDate
            {
                get;
                set;
            }

            public DateTime? LastUpdateDate
            {
                get;
                set;
            }

            public string MigrationStatus
            {
                get;
                set;
            }

            public int? ReadyToMigrate
            {
                get;
                set;
            }

            public string Error
            {
                get;
                set;
            }

            public int? ValidationSuccess
            {
                get;
                set;
            }

            /// <summary>
            /// UPC 0 marks the empty object that GetPOLMigrationRecord returns for a missing row.
            /// </summary>
            public POLMigration()
            {
                UPC = 0;
            }
        }

        /// <summary>
        /// Plain copy of a POLPublishQueues row, used by InsertPOLQueue, the POL publish readers
        /// and UpdatePOLPublishQueue, which matches rows on UPC and PublishTypeCode.
        /// </summary>
        public class POLQueue
        {
            public int? UPC
            {
                get;
                set;
            }

            public DateTime? InsertedDate
            {
                get;
                set;
            }

            public DateTime? ProcessedDate
            {
                get;
                set;
            }

            public string ErrorMessage
            {
                get;
                set;
            }

            public string PublishTypeCode
            {
                get;
                set;
            }

            public int? RevisionID
            {
                get;
                set;
            }

            public string ProcessStatus
            {
                get;
                set;
            }

            public string UserName
            {
                get;
                set;
            }

            /// <summary>
            /// UPC 0 marks the empty object that GetPOLPublishQueueRecord returns when no row is
            /// found.
            /// </summary>
            public POLQueue()
            {
                UPC = 0;
            }
        }

        /// <summary>
        /// Plain copy of a PWAProcessArchivals row. Its UPC is nullable and not set by the
        /// constructor, so an empty result from GetArchivalRecord has a null UPC rather than 0.
        /// </summary>
        public class PwaArchive
        {
            public int? UPC
            {
                get;
                set;
            }

            public DateTime? InsertedDate
            {
                get;
                set;
            }

            public DateTime? ProcessedDate
            {
                get;
                set;
            }

            public string ErrorMessage
            {
                get;
                set;
            }

            public string ProcessStatus
            {
                get;
                set;
            }

            public int? PoolRevisionId
            {
                get;
                set;
            }

            public DateTime? LastUpdateDate
            {
                get;
                set;
            }

            public PwaArchive()
            {
            }
        }

        /// <summary>
        /// One task name and its duration text as saved by SetBackupDurationTasks, which stores
        /// Duration in the DraftDuration column.
        /// </summary>
        public class BackupDurationTaskInfo
        {
            private string sTaskName;
            private string sDuration;

            public string TaskName
            {
                get
                {
                    return sTaskName;
                }
                set
                {
                    sTaskName = value;
                }
            }

            public string Duration
            {
                get
                {
                    return sDuration;
                }
                set
                {
                    sDuration = value;
                }
            }
        }

        /// <summary>
        /// Plain copy of a PWAProcessTemplateUpdates row. UPC and PoolRevisionId together pick the
        /// row in AddPWAProcessTemplateUpdateRecord and UpdatePWAProcessTemplateUpdate, and
        /// ProcessStatus must be set before an update because it is compared there.
        /// </summary>
        public class PWAProcessTemplateUpdateRecord
        {
            public string UPC { get; set; }
            public string CurrentEPT { get; set; }
            public string RequestedEPT { get; set; }
            public DateTime? InsertedDate { get; set; }
            public DateTime? ProcessedDate { get; set; }
            public DateTime? LastUpdateDate { get; set; }
            public string ErrorMessage { get; set; }
            public string ProcessStatus { get; set; }

            public int? PoolRevisionId { get; set; }
        }

        /// <summary>
        /// Result of the set-baseline claim methods and input to UpdateSetBaseLineRecord.
        /// SetbaseLineId picks the row, ProcessStatus is the status to write, and ProcessedDate and
        /// ErrorMessage are copied only when set. Results holds bool.TrueString or a message, and
        /// an empty UPC means nothing was claimed.
        /// </summary>
        public class SetBaseLineInfo
        {
            public string UPC { get; set; }
            public DateTime? ProcessedDate { get; set; }
            public string BaselineTypeCode { get; set; }
            public string ProcessStatus { get; set; }
            public string ErrorMessage { get; set; }
            public string Results { get; set; }
            public int SetbaseLineId { get; set; }
        }
        #endregion
    }
}
