// Stand-in for the old static AutoMapper API (Mapper.CreateMap, FindTypeMapFor, ForMember/MapFrom,
// NullSubstitute, AssertConfigurationIsValid, Map<IDataReader, List<T>>), which no served AutoMapper
// has. A map from IDataReader to T fills each configured member of a new T per row, converting the
// cell value to the member's type; DBNull and null become null.
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace AutoMapper
{
    public interface IMemberConfigurationExpression<TSource>
    {
        void MapFrom<TMember>(Func<TSource, TMember> sourceMember);

        void NullSubstitute(object nullSubstitute);
    }

    public interface IMappingExpression<TSource, TDestination>
    {
        IMappingExpression<TSource, TDestination> ForMember(string name, Action<IMemberConfigurationExpression<TSource>> memberOptions);
    }

    public class TypeMap
    {
        internal readonly Dictionary<PropertyInfo, Func<object, object>> Members = new Dictionary<PropertyInfo, Func<object, object>>();
    }

    public static class Mapper
    {
        private static readonly Dictionary<Tuple<Type, Type>, TypeMap> Maps = new Dictionary<Tuple<Type, Type>, TypeMap>();

        public static TypeMap FindTypeMapFor<TSource, TDestination>()
        {
            lock (Maps)
            {
                return Maps.TryGetValue(Tuple.Create(typeof(TSource), typeof(TDestination)), out var map) ? map : null;
            }
        }

        public static IMappingExpression<TSource, TDestination> CreateMap<TSource, TDestination>()
        {
            var map = new TypeMap();
            lock (Maps)
            {
                Maps[Tuple.Create(typeof(TSource), typeof(TDestination))] = map;
            }
            return new MappingExpression<TSource, TDestination>(map);
        }

        /// <summary>Every configured member must be a writable property of its destination.</summary>
        public static void AssertConfigurationIsValid()
        {
            // Only configured members are checked, and only for being writable; AutoMapper also
            // throws AutoMapperConfigurationException for any destination member left unmapped.
            lock (Maps)
            {
                foreach (var map in Maps.Values)
                {
                    foreach (var member in map.Members.Keys)
                    {
                        if (!member.CanWrite)
                        {
                            throw new InvalidOperationException($"{member.DeclaringType.Name}.{member.Name} cannot be written.");
                        }
                    }
                }
            }
        }

        /// <summary>Maps every row of a data reader to a new element of the list.</summary>
        public static TDestination Map<TSource, TDestination>(TSource source)
        {
            // Only an IDataReader source mapped to a generic list is handled, and a missing map
            // throws KeyNotFoundException here; AutoMapper maps any configured pair and reports a
            // missing map with AutoMapperMappingException.
            var elementType = typeof(TDestination).GetGenericArguments()[0];
            TypeMap map;
            lock (Maps)
            {
                map = Maps[Tuple.Create(typeof(IDataReader), elementType)];
            }
            var list = (System.Collections.IList)Activator.CreateInstance(typeof(TDestination));
            var reader = (IDataReader)source;
            while (reader.Read())
            {
                var item = Activator.CreateInstance(elementType);
                // Only members set up with ForMember are filled; AutoMapper also fills destination
                // members whose names match a reader column.
                foreach (var member in map.Members)
                {
                    var value = member.Value(reader);
                    var type = Nullable.GetUnderlyingType(member.Key.PropertyType) ?? member.Key.PropertyType;
                    member.Key.SetValue(item, value == null || value is DBNull ? null : Convert.ChangeType(value, type));
                }
                list.Add(item);
            }
            return (TDestination)list;
        }

        private class MappingExpression<TSource, TDestination> : IMappingExpression<TSource, TDestination>
        {
            private readonly TypeMap map;

            public MappingExpression(TypeMap map)
            {
                this.map = map;
            }

            public IMappingExpression<TSource, TDestination> ForMember(string name, Action<IMemberConfigurationExpression<TSource>> memberOptions)
            {
                var member = new MemberConfiguration<TSource>();
                memberOptions(member);
                map.Members[typeof(TDestination).GetProperty(name)] = source => member.Resolve((TSource)source);
                return this;
            }
        }

        private class MemberConfiguration<TSource> : IMemberConfigurationExpression<TSource>
        {
            private Func<TSource, object> resolver;
            private object nullSubstitute;

            public void MapFrom<TMember>(Func<TSource, TMember> sourceMember)
            {
                resolver = source => sourceMember(source);
            }

            public void NullSubstitute(object nullSubstitute)
            {
                this.nullSubstitute = nullSubstitute;
            }

            public object Resolve(TSource source)
            {
                return resolver(source) ?? nullSubstitute;
            }
        }
    }
}
