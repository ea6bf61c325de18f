/*
 * Base for filter parameter sets: construction applies the subclass defaults, and ToString lists
 * every public property by reflection.
 */
using System.Linq;
using System.Reflection;
using System.Text;

namespace DorriRen.Application.Params
{
    public abstract class BaseFilterParams
    {
        public abstract BaseFilterParams SetDefault();

        public BaseFilterParams()
        {
            // This calls the override before the subclass constructor body and any object
            // initializer run, so initializer values overwrite these defaults.
            SetDefault();
        }

        public override string ToString()
        {
            var properties = this.GetType().GetProperties();
            var sb = new StringBuilder().Append("[ ");
            // Null values print as NULL, e.g. "[ MinimumId : 1; StartDate : NULL; ]".
            properties.ToList().ForEach(p => { sb.Append($"{p.Name} : {p.GetValue(this) ?? "NULL"}; "); });
            sb.Append("]");

            return sb.ToString();
        }
    }
}
