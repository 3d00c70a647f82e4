/// <summary>
/// Holds a server host and path, whose setters are private, so only ServerInfo can change them.
/// </summary>
class ServerInfo
{
    private string _host;
    private string _path;

    public string Host
    {
        get { return _host; }
        private set { _host = value; }
    }

    public string Path
    {
        get { return _path; }
        private set { _path = value; }
    }
}
