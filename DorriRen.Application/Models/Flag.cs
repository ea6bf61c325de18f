/*
 * A named value that WithValue changes in place, returning the same instance so the update can be
 * chained.
 */
namespace DorriRen.Application.Models
{
    public class Flag
    {
        public string FlagName { get; private set; }
        public object Value { get; private set; }

        public Flag(string flagName, object value)
        {
            FlagName = flagName;
            Value = value;
        }

        public Flag WithValue(object value)
        {
            Value = value;
            return this;
        }
    }
}
