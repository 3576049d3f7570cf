/*
 * Plain record for one SetBaseLine row with timestamps, status, error text and a baseline type
 * code.
 */
using System;
namespace RALDEVEX.PWAStagingDataAccess
{
    public class SetBaseLine
    {
        public int SetBaseLine_Id { get; set; }
        public string UPC { get; set; }
        public Nullable<System.DateTime> Inserted_Date { get; set; }
        public Nullable<System.DateTime> Processed_Date { get; set; }
        public string ErrorMessage { get; set; }
        public string BaseLineTypeCode { get; set; }
        public string ProcessStatus { get; set; }
        public Nullable<System.DateTime> Last_Update_Date { get; set; }
        /// <summary>
        /// Virtual so Entity Framework proxies can lazy-load the related CodeBaseLineType when it
        /// is first read.
        /// </summary>
        public virtual CodeBaseLineType CodeBaseLineType { get; set; }
    }
}
