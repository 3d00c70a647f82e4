/*
 * Console entry point that makes sure the background transfer settings file exists and is at the
 * current version. A missing file is created at the current version. When the file exists, its
 * stored version is read, and if it is lower than the current version the file is read and written
 * back in place. Results of creation and update are only logged, so Main ends the same way whether
 * they succeed or fail.
 */
using Common.Logging;
using System;
using System.Reflection;
using BackgroundTransferInitialization;

class Program
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
    static void Main(string[] args)
    {
        var programVersion = Assembly.GetExecutingAssembly().GetName().Version;
        var backgroundTransferSetting = new BackgroundTransferSettings();

        string directory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        // The value logged as LastSettingsVersion is the executable's own assembly version, not
        // the version stored in the settings file.
        Logger.InfoFormat("LastSettingsVersion: {0}, ProgramDirectory: {1}", programVersion, directory);

        if (!backgroundTransferSetting.ExistSettings())
        {
            Logger.Info("Agent-Settings werden erstellt.");
            if (backgroundTransferSetting.CreateSettings())
            {
                Logger.InfoFormat("Config erfolgreich unter '{0}' gespeichert. Vorherige Datei unter '{1}' gespeichert. Aktuelle Version: {2}", System.IO.Path.GetFileName(backgroundTransferSetting.SettingsFilePath), System.IO.Path.GetDirectoryName(backgroundTransferSetting.SettingsFilePath), backgroundTransferSetting.GetCurrentVersion());
            }
            else
            {
                Logger.Info("Config wurde nicht erstellt.");
            }
        }
        else
        {
            var settingsVersion = backgroundTransferSetting.GetLastVersion();
            var currentVersion = backgroundTransferSetting.GetCurrentVersion();

            Logger.InfoFormat("Version in BackgroundTransfer-Settings: {0}, Version in neuer Settings: {1}", settingsVersion, currentVersion);

            // Versions compare component by component. A file that stores no version reads as 1.4,
            // and 1.4 < 1.5 starts the upgrade. A file already at 1.5 or higher is left untouched.
            if (settingsVersion < currentVersion)
            {
                Logger.Info("Agent-Settings werden aktualisiert.");
                if (backgroundTransferSetting.UpdateSettingsVersion())
                {
                    Logger.Info("Agent-Settings wurde erfolgreich aktualisiert.");
                }
                else
                {
                    Logger.Info("Agent-Settings konnten nicht aktualisiert werden.");
                }
            }
            // Logged only when no upgrade ran.
            else
            {
                Logger.Info("Aktualisierung der Agent-Settings nicht nötig.");
            }
        }
        // Logged on every path, after whichever branch ran.
        Logger.Info("Verbundung mit Netzlaufwerk aufheben.");
    }
}
