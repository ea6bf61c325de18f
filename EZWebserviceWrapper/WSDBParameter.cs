using System.Collections.ObjectModel;
using System.Data;

namespace EZWebserviceWrapper
{
    /// <summary>
    /// A parameter of the command that <see cref="WSDB2"/> runs on the data collector.
    /// </summary>
    public class WSDBParameter
    {
        public WSDBParameter(string name, object value, SqlDbType type, ParameterDirection direction, int size)
        {
            Name = name;
            Value = value;
            Type = type;
            Direction = direction;
            Size = size;
        }

        public string Name { get; }

        public object Value { get; set; }

        public SqlDbType Type { get; }

        public ParameterDirection Direction { get; }

        public int Size { get; }
    }

    /// <summary>
    /// The parameters of a command, indexed by name.
    /// </summary>
    public class WSDBParameterCollection : KeyedCollection<string, WSDBParameter>
    {
        protected override string GetKeyForItem(WSDBParameter item) => item.Name;
    }
}
