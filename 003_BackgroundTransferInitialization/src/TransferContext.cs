/*
 * Entity Framework context that also implements ITransferContext. It exposes release files,
 * devices, products, platforms, locales, channels, vendors, categories, tags and languages as
 * DbSet collections, which can be queried and can add or remove entities. Releases alone is a
 * DbQuery, so through that property releases can be queried but not added or removed.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

internal class TransferContext : DbContext, ITransferContext
{
    private DbQuery<Release> _releases;
    private DbSet<ReleaseFile> _releaseFiles;
    private DbSet<Product> _products;
    private DbSet<Device> _devices;
    private DbSet<Platform> _platforms;
    private DbSet<Locale> _locales;
    private DbSet<Channel> _channels;
    private DbSet<Vendor> _vendors;
    private DbSet<Category> _categories;
    private DbSet<Tag> _tags;
    private DbSet<Language> _languages;
    private bool _disposed;
    public DbQuery<Release> Releases { get; }
    public DbSet<ReleaseFile> ReleaseFiles { get; }
    public DbSet<Device> Devices { get; }
    public DbSet<Product> Products { get; }
    public DbSet<Platform> Platforms { get; }
    public DbSet<Locale> Locales { get; }
    public DbSet<Channel> Channels { get; }
    public DbSet<Vendor> Vendors { get; }
    public DbSet<Category> Categories { get; }
    public DbSet<Tag> Tags { get; }
    public DbSet<Language> Languages { get; }
}
