using System.Reflection;

namespace Lightning.MAUI.Core.Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// The concrete, non-generic-definition classes of the assembly that have a public parameterless constructor.
    /// </summary>
    public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        => assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                                             && type.GetConstructor(Type.EmptyTypes) != null);
}
