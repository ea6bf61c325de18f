/*
 * Category entry pairing a numeric Id with its Name.
 */
using AlohaRelay.Model.Dbf.Common;

namespace AlohaRelay.Model.Dbf.Dict
{
    public class CAT : ModelBase
    {
        [Data]
        public double Id { get; set; }
        [Data]
        public string Name { get; set; }

    }
}
