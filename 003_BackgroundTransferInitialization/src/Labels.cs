/// <summary>
/// Static class exposing a read-only Title string that has no setter.
/// </summary>
static class Labels
{
    public static string Title { get; }
}
