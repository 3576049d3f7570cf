/*
 * Plain property bag pairing a UPC and task name with a draft duration stored as text.
 */
namespace RALDEVEX.PWAStagingDataAccess
{
    public partial class BackupDurationTask
    {
        public int BackupDurationTasks_Id { get; set; }
        public string UPC { get; set; }
        public string TaskName { get; set; }
        public string DraftDuration { get; set; }
    }
}
