namespace Lightning.Core.Repositories;

/// <summary>
/// This exception is thrown whenever a repository is accessed before the database is initialized via RepositoryBase.Initialize
/// </summary>
public sealed class RepositoryUninitializedException : Exception
{
    /// <summary>
    /// Holds text naming the repository type that was used before Initialize.
    /// </summary>
    public readonly string ErrorMessage;
    public RepositoryUninitializedException(string typeName)
    {
        ErrorMessage = $"Trying to access repository {typeName} before Initialize has been called";
    }
}
