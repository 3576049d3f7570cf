/*
 * Plain entity classes for several staging tables, each a bag of auto-properties that the
 * PWAStaging_Entities context maps through its model. Nullable<T> marks columns that may be empty,
 * so readers must check HasValue before using them, while non-nullable members such as
 * PWAScheduleRUM.Created_Date always hold a value, DateTime.MinValue if never assigned. The
 * classes hold no logic and none references another entity.
 */
namespace RALDEVEX.PWAStagingDataAccess
{
    using System;
    
    /// <summary>
    /// UPC is a string here, while PoolPWAMigration, PoolPWASyncQueue and PWAProcessArchival carry
    /// it as an int, so comparing or copying UPCs between them needs a conversion.
    /// </summary>
    public class PublishQueue
    {
        public int PublishQueueId { get; set; }
        public string UPC { get; set; }
        public Nullable<System.DateTime> Inserted_Date { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public string PublishTypeCode { get; set; }
    }
    
    /// <summary>
    /// Members keep lower-case underscore names; processed_flag is a nullable int rather than a
    /// bool, so null and any stored number are all possible values.
    /// </summary>
    public class debNotification
    {
        public int notification_id { get; set; }
        public string interface_system_nm { get; set; }
        public Nullable<int> processed_flag { get; set; }
        public Nullable<System.DateTime> updated_dt { get; set; }
    }
    
    /// <summary>
    /// Pairs the current and requested EPT strings for one UPC with status, error text, insert,
    /// process and update timestamps and an optional pool revision id.
    /// </summary>
    public class PWAProcessTemplateUpdate
    {
        public int PWAProcessTemplateUpdateId { get; set; }
        public string UPC { get; set; }
        public string CurrentEPT { get; set; }
        public string RequestedEPT { get; set; }
        public Nullable<System.DateTime> InsertedDate { get; set; }
        public Nullable<System.DateTime> ProcessedDate { get; set; }
        public string ErrorMessage { get; set; }
        public string ProcessStatus { get; set; }
        public Nullable<int> PoolRevisionId { get; set; }
        public Nullable<System.DateTime> LastUpdateDate { get; set; }
    }
    
    /// <summary>
    /// Beyond the POLMigrationQueue fields it also tracks a MigrationStep, a Phase and a
    /// post-migration validation message; there is no separate id, only the int UPC.
    /// </summary>
    public class PoolPWAMigration
    {
        public int UPC { get; set; }
        public Nullable<System.DateTime> Inserted_Date { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public string MigrationStep { get; set; }
        public string Status { get; set; }
        public Nullable<System.DateTime> Last_Update_Date { get; set; }
        public string ErrorMessage { get; set; }
        public Nullable<int> Phase { get; set; }
        public Nullable<int> ReadyToMigrate { get; set; }
        public Nullable<int> ValidationSuccess { get; set; }
        public string PostMigrationValidationMessage { get; set; }
    }
    
    /// <summary>
    /// Created_Date is non-nullable, so a new instance holds DateTime.MinValue until assigned;
    /// transaction_seq is a nullable decimal.
    /// </summary>
    public class PWAScheduleRUM
    {
        public int Id { get; set; }
        public string UPC { get; set; }
        public string Activity_Code { get; set; }
        public Nullable<System.DateTime> Actual_Begin_Date { get; set; }
        public Nullable<System.DateTime> Actual_End_Date { get; set; }
        public System.DateTime Created_Date { get; set; }
        public string Created_User { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public Nullable<int> ToBeProcessed { get; set; }
        public string PWAErrorMessage { get; set; }
        public Nullable<decimal> transaction_seq { get; set; }
        public string Comments { get; set; }
    }
    
    /// <summary>
    /// Same properties as PWAScheduleRUM in a different order; code handling both must treat them
    /// as separate types, since they share no base class or interface.
    /// </summary>
    public class PWAScheduleCEDAR
    {
        public int Id { get; set; }
        public string UPC { get; set; }
        public string Activity_Code { get; set; }
        public Nullable<System.DateTime> Actual_Begin_Date { get; set; }
        public Nullable<System.DateTime> Actual_End_Date { get; set; }
        public string Comments { get; set; }
        public System.DateTime Created_Date { get; set; }
        public string Created_User { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public Nullable<int> ToBeProcessed { get; set; }
        public string PWAErrorMessage { get; set; }
        public Nullable<decimal> transaction_seq { get; set; }
    }
    
    /// <summary>
    /// Processed is a nullable int rather than a bool, kept alongside Processed_Date.
    /// </summary>
    public class PoolPWASyncQueue
    {
        public int UPC { get; set; }
        public Nullable<System.DateTime> Inserted_Date { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public Nullable<int> Processed { get; set; }
        public Nullable<System.DateTime> Last_Update_Date { get; set; }
        public string ErrorMessage { get; set; }
    }
    
    /// <summary>
    /// Matches PWAProcessTemplateUpdate without the two EPT fields, and with UPC as a nullable int
    /// instead of a string.
    /// </summary>
    public class PWAProcessArchival
    {
        public int PWAProcessArchivalId { get; set; }
        public Nullable<int> UPC { get; set; }
        public Nullable<System.DateTime> InsertedDate { get; set; }
        public Nullable<System.DateTime> ProcessedDate { get; set; }
        public string ErrorMessage { get; set; }
        public string ProcessStatus { get; set; }
        public Nullable<int> PoolRevisionId { get; set; }
        public Nullable<System.DateTime> LastUpdateDate { get; set; }
    }
}
