/*
 * Enumerations that tag settings-tree nodes by settings kind and data kind, and name the kinds of
 * file entries to collect.
 */
namespace FeedbackCollector.EnumTypes
{
    public enum TypeSettings
    {
        MCFiles,
    }

    public enum TypeData
    {
        Info,
        RegistryPath,
        RegistryKey,
        PathFiles,
        File,
    }

    public enum TypeFiles
    {
        File,
        Path,
        SubDirectory,
    }
}
