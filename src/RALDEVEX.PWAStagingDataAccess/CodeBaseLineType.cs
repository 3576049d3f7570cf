/*
 * Code and description pair with a virtual collection of related SetBaseLine items.
 */
using System.Collections.Generic;

namespace RALDEVEX.PWAStagingDataAccess
{
    public partial class CodeBaseLineType
    {
        public CodeBaseLineType()
        {
            // Starts the collection empty so callers can add items without a null check.
            this.SetBaseLines = new HashSet<SetBaseLine>();
        }
    
        public string code { get; set; }
        public string Description { get; set; }
    
        public virtual ICollection<SetBaseLine> SetBaseLines { get; set; }
    }
}
