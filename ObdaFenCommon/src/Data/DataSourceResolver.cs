namespace ObdaFen.Common.Data
{
    /// <summary>
    /// Turns a qualified name (root folder, i.e. the data's source, then folders and name) into the full name without the root.
    /// </summary>
    public static class DataSourceResolver
    {
        public static string ResolveFullName(string qualifiedName)
        {
            if (qualifiedName == null)
                return null;

            int dot = qualifiedName.IndexOf('.');
            return dot < 0 ? qualifiedName : qualifiedName.Substring(dot + 1);
        }
    }
}
