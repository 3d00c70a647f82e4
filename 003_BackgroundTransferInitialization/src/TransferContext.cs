using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

/// <summary>
/// Entity Framework context listing each entity set of the transfer model.
/// </summary>
internal class TransferContext : DbContext, ITransferContext
{
    /// <summary>
    /// Releases is a query set while every other member is an entity set.
    /// </summary>
    private DbQuery<Release> _releases;
    private DbSet<ReleaseFile> _releaseFiles;
    /// <summary>
    /// Products holds ExamRecord entities, despite the property name.
    /// </summary>
    private DbSet<ExamRecord> _products;
    private DbSet<Device> _devices;
    private DbSet<Platform> _platforms;
    private DbSet<Locale> _locales;
    private DbSet<Channel> _channels;
    /// <summary>
    /// Vendors holds CodeLabel entities and Tags holds NamedCode entities; the names differ from
    /// the types.
    /// </summary>
    private DbSet<CodeLabel> _vendors;
    private DbSet<Category> _categories;
    private DbSet<NamedCode> _tags;
    private DbSet<Language> _languages;
    private bool _disposed;
    public DbQuery<Release> Releases { get; }
    public DbSet<ReleaseFile> ReleaseFiles { get; }
    public DbSet<Device> Devices { get; }
    public DbSet<ExamRecord> Products { get; }
    public DbSet<Platform> Platforms { get; }
    public DbSet<Locale> Locales { get; }
    public DbSet<Channel> Channels { get; }
    public DbSet<CodeLabel> Vendors { get; }
    public DbSet<Category> Categories { get; }
    public DbSet<NamedCode> Tags { get; }
    public DbSet<Language> Languages { get; }
}
