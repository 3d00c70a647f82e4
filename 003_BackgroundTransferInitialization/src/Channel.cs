/*
 * Entity for a channel with a title, a URL, a checksum and flags for enabled and default, compared
 * by Id alone.
 */
using System;
using System.ComponentModel.DataAnnotations;

internal class Channel : IEquatable<Channel>
{
    private int _id;
    private string _title;
    private string _url;
    private string _checksum;
    private bool _isEnabled;
    private bool _isDefault;
    public int Id { get; set; }
    public string Title { get; set; }
    public string Url { get; set; }
    public string Checksum { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsDefault { get; set; }

    /// <summary>
    /// Channels are the same when their keys are.
    /// </summary>
    public bool Equals(Channel other)
    {
        // Only Id is compared, so two channels with the same Id but a different Url or Title are
        // equal, and a null argument gives false.
        return other != null && Id == other.Id;
    }
}
