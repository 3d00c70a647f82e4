using System;

namespace BackgroundTransferInitialization
{
    /// <summary>
    /// Creates the service's settings file or brings it to the current version.
    /// </summary>
    public interface ISettingsInitializer
    {
        string SettingsFilePath { get; }
        bool ExistSettings();
        bool CreateSettings();
        Version GetLastVersion();
        Version GetCurrentVersion();
        bool UpdateSettingsVersion();
    }
}
