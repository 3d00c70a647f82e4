/*
 * Holds a connection to a network share through the Windows NetApi32 functions NetUseAdd and
 * NetUseDel, which are reached by P/Invoke with Unicode strings. UseInfo is the native buffer that
 * NetUseAdd takes by reference. Dispose cancels the connection through NetUseDel.
 */
using System;
using System.Runtime.InteropServices;

internal class NetworkShare : IDisposable
{
    private bool _disposed;
    private string _sharePath;
    private string _domain;
    private string _username;
    private string _password;
    private int _returnCode;

    [DllImport("NetApi32.dll", EntryPoint = "NetUseAdd", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint NetUseAdd(string uncServerName, uint level, ref UseInfo buffer, out uint parmError);

    [DllImport("NetApi32.dll", EntryPoint = "NetUseDel", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint NetUseDel(string uncServerName, string useName, uint forceCond);

    public int ErrorCode { get; }
    public string ShareName { get; }

    /// <summary>
    /// Sequential layout marshals the fields in declared order, which follows USE_INFO_2, so
    /// reordering or removing fields corrupts the buffer that NetUseAdd reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct UseInfo
    {
        public string LocalName;
        public string RemoteName;
        public string Password;
        public uint Status;
        public uint AssignmentType;
        public uint ReferenceCount;
        public uint UseCount;
        public string UserName;
        public string DomainName;
    }

    private enum UseStatus
    {
        Ok = 0,
        Paused = 1,
        SessionLost = 2,
        Disconnected = 3
    }

    /// <summary>
    /// Cancels the share connection once; the connection is dropped even with files open on it.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        // When no share path was set, no native call is made, so an instance that never connected
        // can still be disposed.
        if (!string.IsNullOrEmpty(_sharePath)) NetUseDel(null, _sharePath, 2);
        // The flag is set after the call, so a second Dispose stops at the guard above and never
        // calls NetUseDel twice.
        _disposed = true;
    }
}
