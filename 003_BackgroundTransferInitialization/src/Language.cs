/*
 * Entity with an integer Id and a string Code, used for languages.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

internal class Language
{
    private int _id;
    private string _code;
    public int Id { get; set; }
    public string Code { get; set; }
}
