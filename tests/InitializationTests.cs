/*
 * Tests BackgroundTransferSettings against the settings file at its real path: creating a missing
 * file, upgrading an older one, and the version assumed when the file names none. xUnit makes a
 * new instance for each test and disposes it afterwards, so each test starts without a file
 * through a fresh RealSettingsFile, and any file the machine already had is restored when the test
 * ends.
 */
using System;
using System.IO;
using BackgroundTransferInitialization;
using Xunit;
using Zendeza.Data.BackgroundTransfer;
using Zendeza.Domain.Transfer;

/// <summary>
/// The settings initialisation on the settings file at its real path; a file already there is put
/// back afterwards.
/// </summary>
public class InitializationTests : IDisposable
{
    private readonly RealSettingsFile _file = new RealSettingsFile();
    private string _path { get { return _file.Path; } }

    public void Dispose()
    {
        _file.Dispose();
    }

    [Fact]
    public void MissingFileIsCreatedAtTheCurrentVersionWithDefaults()
    {
        var settings = new BackgroundTransferSettings();
        // The settings class must target the same path that the guard cleared.
        Assert.Equal(_path, settings.SettingsFilePath);
        Assert.False(settings.ExistSettings());
        Assert.True(settings.CreateSettings());
        Assert.True(settings.ExistSettings());
        // A second instance reading the new file must see the version that the first one wrote.
        Assert.Equal(settings.GetCurrentVersion(), new BackgroundTransferSettings().GetLastVersion());
        var read = new XmlDataContext(_path);
        read.Read();
        Assert.Empty(read.TransferJobs);
        Assert.Equal(TimeSpan.FromMinutes(5), read.GeneralSettings.DatabasePollingInterval);
    }

    [Fact]
    public void OlderFileIsUpgradedKeepingItsJobsAndACurrentOneIsLeftAlone()
    {
        var old = new XmlDataContext(_path);
        old.TransferJobs.Add(new TransferJob { Name = "first" });
        old.TransferJobs.Add(new TransferJob { Name = "second", Enabled = true });
        old.GeneralSettings.DatabasePollingInterval = TimeSpan.FromMinutes(2);
        Assert.True(old.Save());
        // Rewriting the version tag as text makes the saved file look like a 1.4 file while its
        // jobs and interval stay as saved.
        File.WriteAllText(_path, File.ReadAllText(_path).Replace("<Version>1.5</Version>", "<Version>1.4</Version>"));

        var settings = new BackgroundTransferSettings();
        Assert.Equal(new Version(1, 4), settings.GetLastVersion());
        Assert.True(settings.GetLastVersion() < settings.GetCurrentVersion());
        Assert.True(settings.UpdateSettingsVersion());

        var upgraded = new BackgroundTransferSettings();
        Assert.Equal(upgraded.GetCurrentVersion(), upgraded.GetLastVersion());
        var read = new XmlDataContext(_path);
        read.Read();
        // The upgrade keeps both jobs in order, the second job's Enabled flag and the two-minute
        // interval.
        Assert.Equal(new[] { "first", "second" }, read.TransferJobs.ConvertAll(j => j.Name));
        Assert.True(read.TransferJobs[1].Enabled);
        Assert.Equal(TimeSpan.FromMinutes(2), read.GeneralSettings.DatabasePollingInterval);
        // The write time is taken before another instance reads the file, so an unchanged time
        // shows that reading a current file writes nothing.
        var written = File.GetLastWriteTimeUtc(_path);
        var current = new BackgroundTransferSettings();
        Assert.False(current.GetLastVersion() < current.GetCurrentVersion());
        Assert.Equal(written, File.GetLastWriteTimeUtc(_path));
    }

    [Fact]
    public void FileWithoutAVersionCountsAs14()
    {
        new XmlDataContext(_path).Save();
        // Removing the tag altogether must read as 1.4, the same as an explicit 1.4.
        File.WriteAllText(_path, File.ReadAllText(_path).Replace("<Version>1.5</Version>", ""));
        Assert.Equal(new Version(1, 4), new BackgroundTransferSettings().GetLastVersion());
    }
}
