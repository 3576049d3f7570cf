/*
 * Plain property bag holding a code string and its description text.
 */
namespace RALDEVEX.PWAStagingDataAccess
{
    public partial class CodePublishType
    {
        public string code { get; set; }
        public string Description { get; set; }
    }
}
