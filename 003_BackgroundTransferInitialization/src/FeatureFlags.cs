/*
 * Static class exposing one read-only boolean, IsSupported, beside a private default field.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Infrastructure.DependencyResolution;

static class FeatureFlags
{
    private static readonly bool SupportedDefault;
    public static bool IsSupported { get; }
}
