/// <summary>
/// A settings store, as XmlManifestReader declares it; it declares no members.
/// </summary>
internal interface ISettingsStore
{
}
