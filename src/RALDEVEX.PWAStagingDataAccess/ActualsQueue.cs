/*
 * Plain property bag: an integer id, a UPC string, two nullable timestamps that may be left unset,
 * and error message text.
 */
using System;

namespace RALDEVEX.PWAStagingDataAccess
{
  
    public partial class ActualsQueue
    {
        public int ActualsQueue_Id { get; set; }   
        public string UPC { get; set; }   
        public DateTime? AddedDt { get; set; }   
        public DateTime? ProcessedDt { get; set; }

        public string ErrorMessage { get; set; }
    }
}
