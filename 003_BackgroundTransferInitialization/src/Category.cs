/*
 * Entity with an integer Id and a Name, used by TransferContext.
 */
using System.ComponentModel.DataAnnotations;

internal class Category
{
    private int _id;
    private string _name;
    public int Id { get; set; }
    public string Name { get; set; }
}
