/*
 * Empty base class that every record model shown here derives from.
 */
namespace AlohaRelay.Model.Dbf.Common
{
    public class ModelBase
    {
        public ModelBase() { }
    }
}
