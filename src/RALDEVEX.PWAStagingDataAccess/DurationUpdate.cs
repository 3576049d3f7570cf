/*
 * Plain record carrying an id, a UPC string and an AwaitingApproval flag.
 */
namespace RALDEVEX.PWAStagingDataAccess
{
    public class DurationUpdate
    {
        public int DurationUpdatesId { get; set; }
        public string UPC { get; set; }
        public bool AwaitingApproval { get; set; }
    }
}
