/*
 * Entity describing a device by name, model, serial, address and owner, with flags for active and
 * locked and a byte of flags. It has no behavior of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

internal class Device
{
    private int _id;
    private string _name;
    private bool _isActive;
    private byte _flags;
    private bool _isLocked;
    private string _model;
    private string _serial;
    private string _address;
    private string _owner;
    public int Id { get; set; }
    public string Name { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// Flags is a byte, so it holds values from 0 to 255.
    /// </summary>
    public byte Flags { get; set; }
    public bool IsLocked { get; set; }
    public string Model { get; set; }
    public string Serial { get; set; }
    public string Address { get; set; }
    public string Owner { get; set; }
}
