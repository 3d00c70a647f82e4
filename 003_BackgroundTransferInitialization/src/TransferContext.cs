using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

/// <summary>
/// Entity Framework context listing each entity set of the transfer model.
/// </summary>
internal class TransferContext : ContextBase, ITransferContext
{
    /// <summary>
    /// Releases is a query set while every other member is an entity set.
    /// </summary>
    private QuerySet<Release> _releases;
    private EntitySet<ReleaseFile> _releaseFiles;
    /// <summary>
    /// Products holds ExamRecord entities, despite the property name.
    /// </summary>
    private EntitySet<ExamRecord> _products;
    private EntitySet<Device> _devices;
    private EntitySet<Platform> _platforms;
    private EntitySet<Locale> _locales;
    private EntitySet<Channel> _channels;
    /// <summary>
    /// Vendors holds CodeLabel entities and Tags holds NamedCode entities; the names differ from
    /// the types.
    /// </summary>
    private EntitySet<CodeLabel> _vendors;
    private EntitySet<Category> _categories;
    private EntitySet<NamedCode> _tags;
    private EntitySet<Language> _languages;
    private bool _disposed;
    public QuerySet<Release> Releases { get; }
    public EntitySet<ReleaseFile> ReleaseFiles { get; }
    public EntitySet<Device> Devices { get; }
    public EntitySet<ExamRecord> Products { get; }
    public EntitySet<Platform> Platforms { get; }
    public EntitySet<Locale> Locales { get; }
    public EntitySet<Channel> Channels { get; }
    public EntitySet<CodeLabel> Vendors { get; }
    public EntitySet<Category> Categories { get; }
    public EntitySet<NamedCode> Tags { get; }
    public EntitySet<Language> Languages { get; }
}
