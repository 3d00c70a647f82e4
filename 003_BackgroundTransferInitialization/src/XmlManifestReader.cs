/*
 * Settings store implementing ISettingsStore that exposes general settings, a list of transfer
 * requests, and an application version and a target version, all through read-only properties.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Zendeza.Domain.Transfer;

internal class XmlManifestReader : ISettingsStore
{
    private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    private readonly Version _version;
    private readonly GeneralSettings _context;
    private readonly List<TransferRequest> _items;
    private string _agentVersion;
    private readonly string _databasePassword;
    public GeneralSettings Context { get; }
    /// <summary>
    /// The property has no setter, but its type is a mutable List, so callers can still add or
    /// remove requests in the list it returns.
    /// </summary>
    public List<TransferRequest> Items { get; }
    public Version AppVersion { get; }
    public Version TargetVersion { get; }
}
