/*
 * Holds one check's header record: business date, employee, table and check ids, and a tab id and
 * name, each tagged with the Data attribute.
 */
using System;
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Data
{
    public class GChkInfo : ModelBase
    {
        [Data]
        public DateTime DOB { get; set; }
        [Data]
        public double Employee { get; set; }
        [Data]
        public double Tableid { get; set; }
        [Data]
        public double Checkid { get; set; }
        [Data]
        public string Fktabid { get; set; }
        [Data]
        public string Tabname { get; set; }
    }
}
