/*
 * Plain record for one POLPublishQueue row: its own integer id, an optional int UPC, insert and
 * process timestamps, a publish type code, an optional revision id, status, error text and user
 * name.
 */
using System;
namespace RALDEVEX.PWAStagingDataAccess
{
    public class POLPublishQueue
    {
        public int POLPublishQueueId { get; set; }
        public Nullable<int> UPC { get; set; }
        public Nullable<System.DateTime> Inserted_Date { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public string PublishTypeCode { get; set; }
        public Nullable<int> RevisionID { get; set; }
        public string ErrorMessage { get; set; }
        public string ProcessStatus { get; set; }
        public string UserName { get; set; }
    }
}
