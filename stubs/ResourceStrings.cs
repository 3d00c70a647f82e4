// Stand-in for the product's hidden-string table: the real class decodes the messages that
// TransferProcessor logs by number. They are not decoded here and no message text is given;
// GetString answers the number itself, so each log line still says which message it was.
internal static class ResourceStrings
{
    internal static string GetString(int number)
    {
        return number.ToString();
    }
}
