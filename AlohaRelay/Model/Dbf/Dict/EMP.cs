/*
 * Employee entry; SetEmployeeName joins Firstname and Lastname for the check's employee and
 * managers.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class EMP: ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Firstname { get; set; }
        [Data]
        public string Lastname { get; set; }
    }
}
