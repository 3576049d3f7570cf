/*
 * Plain record giving one UPC three independent flags for scoping, design and final rebaseline.
 */
namespace RALDEVEX.PWAStagingDataAccess
{
    public class ReBaseLineUpdate
    {
        public int ReBaseLineUpdatesId { get; set; }
        public string UPC { get; set; }
        public bool RequiresScopingRebaseline { get; set; }
        public bool RequiresDesignRebaseline { get; set; }
        public bool RequiresFinalRebaseline { get; set; }
    }
}
