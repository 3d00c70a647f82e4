/*
 * Entity with an integer Id and a string Code, used for locales.
 */
using System.ComponentModel.DataAnnotations;

internal class Locale
{
    private int _id;
    private string _code;
    public int Id { get; set; }
    public string Code { get; set; }
}
