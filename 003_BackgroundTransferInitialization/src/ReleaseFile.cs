/*
 * Entity for a single file in a release. It links to its release, vendor, device and locale and to
 * three channels (main, source and target), with the integer Id properties beside them. It also
 * carries a sequence, a retry count, a revision, a length, creation and modification times, a
 * priority, a hash and a signature. Equality uses only the file's path, name, revision and hash.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Common.Logging;

internal class ReleaseFile : IEquatable<ReleaseFile>
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private int _sequence;
    private int _retryCount;
    private Release _release;
    private int? _parentId;
    private Vendor _vendor;
    private bool _isCompressed;
    private int _length;
    private Device _device;
    private System.DateTime _createdAt;
    private int _revision;
    private Channel _channel;
    private int _channelId;
    private Channel _sourceChannel;
    private int _sourceChannelId;
    private Channel _targetChannel;
    private int _targetChannelId;
    private Locale _locale;
    private int _localeId;
    private string _name;
    private string _path;
    private System.DateTime _modifiedAt;
    private int _priority;
    private string _hash;
    private string _signature;
    public int Sequence { get; set; }
    public int RetryCount { get; set; }
    public virtual Release Release { get; set; }
    /// <summary>
    /// Nullable, so a file may have no parent.
    /// </summary>
    public int? ParentId { get; set; }
    public virtual Vendor Vendor { get; set; }
    public bool IsCompressed { get; set; }
    /// <summary>
    /// Length is an int, so it cannot hold sizes above 2,147,483,647.
    /// </summary>
    public int Length { get; set; }
    public virtual Device Device { get; set; }
    public DateTime CreatedAt { get; set; }
    public int Revision { get; set; }
    public virtual Channel Channel { get; set; }
    public int ChannelId { get; set; }
    public virtual Channel SourceChannel { get; set; }
    public int SourceChannelId { get; set; }
    public virtual Channel TargetChannel { get; set; }
    public int TargetChannelId { get; set; }
    public virtual Locale Locale { get; set; }
    public int LocaleId { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public DateTime ModifiedAt { get; set; }
    public int Priority { get; set; }
    public string Hash { get; set; }
    public string Signature { get; set; }

    /// <summary>
    /// Files are the same when path, name, revision and hash are.
    /// </summary>
    public bool Equals(ReleaseFile other)
    {
        // Two rows with different Sequence, Release or Channel but the same path, name, revision
        // and hash are equal, while a changed hash alone makes them differ. Strings compare
        // ordinally, and two nulls count as equal.
        return other != null && Path == other.Path && Name == other.Name && Revision == other.Revision && Hash == other.Hash;
    }
}
