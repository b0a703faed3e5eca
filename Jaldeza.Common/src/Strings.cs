namespace Jaldeza.Common
{
    /// <summary>
    /// Messages of the guard checks in Is.
    /// </summary>
    internal static class Strings
    {
        internal const string EmptyOrWhiteSpaceOnlyStringNotAllowed = "An empty or white-space-only string is not allowed.";

        internal const string AllParametersAreNull = "All parameters are null; at least one must be given.";

        internal const string InvalidArgument = "The argument is invalid.";
    }
}
