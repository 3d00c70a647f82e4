/// <summary>
/// Seeds entities of type T, as LegacyFlags declares it; it declares no members.
/// </summary>
internal abstract class EntitySeeder<T> where T : class
{
}
