/*
 * Entity for a product release, identified by its name and its major and minor version. It carries
 * publication state flags (published, mandatory, beta, archived, signed, tested, locked, rollout),
 * a priority and notes. It links to its product, its platform and its files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Common.Logging;

internal class Release : IEquatable<Release>
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private int _majorVersion;
    private int _minorVersion;
    private Product _product;
    private ICollection<ReleaseFile> _files;
    private string _name;
    private bool _isPublished;
    private bool _isMandatory;
    private bool _isBeta;
    private bool _isArchived;
    private bool _isSigned;
    private bool _isTested;
    private bool _isLocked;
    private bool _isRollout;
    private int _priority;
    private Platform _platform;
    private string _notes;
    public int MajorVersion { get; set; }
    public int MinorVersion { get; set; }
    public virtual Product Product { get; set; }
    /// <summary>
    /// Navigation properties are virtual so that Entity Framework can replace them with
    /// lazy-loading proxies, which load the files only when first accessed.
    /// </summary>
    public virtual ICollection<ReleaseFile> Files { get; set; }
    public string Name { get; set; }
    public bool IsPublished { get; set; }
    public bool IsMandatory { get; set; }
    public bool IsBeta { get; set; }
    public bool IsArchived { get; set; }
    public bool IsSigned { get; set; }
    public bool IsTested { get; set; }
    public bool IsLocked { get; set; }
    public bool IsRollout { get; set; }
    public int Priority { get; set; }
    public virtual Platform Platform { get; set; }
    public string Notes { get; set; }
    public bool IsReady { get; }

    /// <summary>
    /// Releases are the same when name, major and minor version are.
    /// </summary>
    public bool Equals(Release other)
    {
        // Product, platform, flags and files are left out of the comparison. For example, two
        // releases named the same at 2.3 are equal even if only one is published. Name compares
        // ordinally, so case matters, and two null names count as equal.
        return other != null && Name == other.Name && MajorVersion == other.MajorVersion && MinorVersion == other.MinorVersion;
    }
}
