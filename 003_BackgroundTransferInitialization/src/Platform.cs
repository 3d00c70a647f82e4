using System.ComponentModel.DataAnnotations;

/// <summary>
/// Platform row: integer key and name.
/// </summary>
internal class Platform
{
    private int _id;
    private string _name;
    public int Id { get; set; }
    public string Name { get; set; }
}
