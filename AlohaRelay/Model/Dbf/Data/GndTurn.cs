/*
 * Holds one turn record: employee, check, table fields, a name, terminal, and open, close and
 * last-pay times each split into hour, minute and second.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GndTurn : AlohaRelay.Model.Dbf.Common.ModelBase
    {
        [Data]
        public double Employee { get; set; }
        
        [Data]
        public double Check { get; set; }
        
        /// <summary>
        /// Table and Tableid are strings, unlike the numeric ids elsewhere in these records.
        /// </summary>
        [Data]
        public string Table { get; set; }
        
        [Data]
        public string Tableid { get; set; }
        
        [Data]
        public string Name { get; set; }

        /// <summary>
        /// Open and close times are ints, e.g. CloseHour 14, CloseMin 30, CloseSec 5 is 14:30:05.
        /// </summary>
        [Data]
        public int CloseHour { get; set; }

        [Data]
        public int CloseMin { get; set; }

        [Data]
        public int CloseSec { get; set; }

        [Data]
        public int OpenHour { get; set; }

        [Data]
        public int OpenMin { get; set; }

        [Data]
        public int OpenSec { get; set; }

        [Data]
        public double Termid { get; set; }

        /// <summary>
        /// The last-pay hour, minute and second are doubles, unlike the int open and close parts.
        /// </summary>
        [Data]
        public double Lastpayhr { get; set; }

        [Data]
        public double Lastpaymn { get; set; }

        [Data]
        public double Lastpaysc { get; set; }
    }
}
