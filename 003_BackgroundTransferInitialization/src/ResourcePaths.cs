/// <summary>
/// Static holder of application directory locations, with six private tag strings and eight
/// read-only path properties for app data, cache, logs, temp, config, manifest, service and backup.
/// None of the properties has a setter.
/// </summary>
static class ResourcePaths
{
    private static readonly string AppDataPathTag;
    private static readonly string CachePathTag;
    private static readonly string LogPathTag;
    private static readonly string TempPathTag;
    private static readonly string ConfigPathTag;
    private static readonly string ManifestPathTag;

    public static string AppDataPath { get; }
    public static string CachePath { get; }
    public static string LogPath { get; }
    public static string TempPath { get; }
    public static string ConfigPath { get; }
    public static string ManifestPath { get; }
    public static string ServicePath { get; }
    public static string BackupPath { get; }
}
