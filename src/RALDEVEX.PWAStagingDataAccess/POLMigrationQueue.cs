/*
 * Plain record for one POLMigrationQueue row: a UPC, insert, process and update timestamps, a
 * status string, error text and two nullable integer markers.
 */
using System;
namespace RALDEVEX.PWAStagingDataAccess
{
    public class POLMigrationQueue
    {
        /// <summary>
        /// UPC is an int here, while DurationUpdate and PublishQueue carry it as a string.
        /// </summary>
        public int UPC { get; set; }
        public Nullable<System.DateTime> Inserted_Date { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public string MigrationStatus { get; set; }
        public Nullable<System.DateTime> Last_Update_Date { get; set; }
        public string ErrorMessage { get; set; }
        public Nullable<int> ReadyToMigrate { get; set; }
        public Nullable<int> ValidationSuccess { get; set; }
    }
}
