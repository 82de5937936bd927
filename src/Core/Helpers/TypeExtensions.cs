/*
 * Reflection helpers: one classifies types as simple for property comparison, one gives the type
 * that a member carries, and one scans every loaded assembly for types assignable to a given type.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace Lightning.MAUI.Core.Helpers;

public static class TypeExtensions
{
    public static bool IsSimpleType(this Type type)
    {
        // Value types, including enums and Nullable<T>, pass here, and string passes through the
        // list, so ClassHelper.PropertiesEqual compares those properties.
        return type.IsValueType
               || type.IsPrimitive
               || new[]
               {
                   typeof(string),
                   typeof(decimal),
                   typeof(DateTime),
                   typeof(DateTimeOffset),
                   typeof(TimeSpan),
                   typeof(Guid)
               }.Contains(type)
               || Convert.GetTypeCode(type) != TypeCode.Object;
    }

    public static Type GetUnderlyingType(this MemberInfo member)
    {
        // A field or property gives its declared type, a method its return type, and an event its
        // handler type; constructors and nested types throw.
        return member.MemberType switch
        {
            MemberTypes.Event => ((EventInfo)member).EventHandlerType,
            MemberTypes.Field => ((FieldInfo)member).FieldType,
            MemberTypes.Method => ((MethodInfo)member).ReturnType,
            MemberTypes.Property => ((PropertyInfo)member).PropertyType,
            _ => throw new ArgumentException("Input MemberInfo must be if type EventInfo, FieldInfo, MethodInfo, or PropertyInfo")
        };
    }

    public static IList<Type> AssignableTypes(this Type type, Enums.AssignableType assignableType)
    {
        // Dynamic assemblies are skipped. Each remaining assembly is read on its own, so one that
        // throws while its types load adds nothing and does not stop the scan.
        var assignableTypes = AppDomain.CurrentDomain.GetAssemblies()
            .Where(x => !x.IsDynamic)
            .SelectMany(assembly =>
            {
                var assemblyTypes = new List<Type>();
                try
                {
                    // An AssignableType value that is not listed leaves the list empty for that
                    // assembly.
                    assemblyTypes = assignableType switch
                    {
                        Enums.AssignableType.All => assembly.GetTypes().ToList(),
                        
                        Enums.AssignableType.Creatable => [.. Extensions.TypeExtensions.CreatableTypes(assembly)],

                        Enums.AssignableType.Defined =>
                        [
                            .. assembly.DefinedTypes.Select(
                                (TypeInfo typeInfo) => typeInfo.AsType()
                            )
                        ],

                        _ => assemblyTypes
                    };
                }
                catch (Exception e)
                {
                    Console.WriteLine("AssignableTypes exc: " + e.Message);
                }
                // The filter below keeps the target type itself as well as the types that derive
                // from or implement it.
                return assemblyTypes;
            })
            .Where(type.IsAssignableFrom)
            .ToList();

        return assignableTypes;
    }
}
