using System;
using RALDEVEX.PWAStagingDataAccess;

namespace SetBaselineExample
{
    /// <summary>
    /// A caller of the staging library: queues a set-baseline request, then hands it out as the set-baseline agent does.
    /// </summary>
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: SetBaselineExample <UPC> <baseline type code: SS, DA or FP>");
                return 1;
            }

            Console.WriteLine("SetBaselineDataRecord: " + DBUtilities.SetBaselineDataRecord(args[0], args[1]));
            DBUtilities.SetBaseLineInfo sbInfo = DBUtilities.GetNextSetBaselineRecord();
            Console.WriteLine("GetNextSetBaselineRecord: UPC " + sbInfo.UPC + ", BaselineTypeCode " + sbInfo.BaselineTypeCode + ", Results " + sbInfo.Results);
            return 0;
        }
    }
}
