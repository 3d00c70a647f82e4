/// <summary>
/// Internal class with no fields, properties or methods of its own.
/// </summary>
internal class Module1
{
}
