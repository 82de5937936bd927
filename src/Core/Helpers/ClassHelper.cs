using System.Reflection;

namespace Lightning.MAUI.Core.Helpers;

public static class ClassHelper
{
    /// <summary>
    /// Compares simple-type properties of the instance against the same properties of another instance.
    /// Example:
    ///     var user1 = new User{ Forename = "Joe", Surname = "Bloggs", DoB = new DateTime(2001, 1, 1) };
    ///     var user2 = new User{ Forename = "Jim", Surname = "Smith" , DoB = new DateTime(2002, 2, 2) };
    ///     user1.PropertiesEqual(user2); // returns false
    ///     user1.PropertiesEqual(user1); // returns true;
    /// </summary>
    /// <param name="ignore">Property names to exclude from the comparison</param>
    public static bool PropertiesEqual<T>(this T self, T to, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public, params string[] ignore)
        where T : class
    {
        // When either side is null the method falls back to reference equality, so two nulls
        // compare equal and one null never does.
        if (self != null && to != null)
        {
            var type = typeof(T);
            var ignoreList = ignore?.ToList() ?? [];

            // Only public instance properties are compared by default. Indexers are skipped
            // because they cannot be read without arguments.
            var query = type.GetProperties(bindingFlags)
                .Where(pi => !ignoreList.Contains(pi.Name) && pi.PropertyType.IsSimpleType() && pi.GetIndexParameters().Length == 0)
                .Select(pi => new { pi, selfValue = pi.GetValue(self, null) })
                .Select(a => new { a, toValue = a.pi.GetValue(to, null) })
                .Where(a => (a.a.selfValue != a.toValue) && (a.a.selfValue == null || !a.a.selfValue.Equals(a.toValue)))
                .Select(a => a.a.selfValue);

            // The query yields one entry per differing property, so any entry means the instances
            // are unequal.
            return !query.Any();
        }
        return self == to;
    }
}
