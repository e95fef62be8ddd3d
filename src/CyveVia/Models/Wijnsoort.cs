/*
 * Wine type record holding only an id and a name.
 */
namespace CyveVia.Models
{
    public class Wijnsoort
    {
        public int Id { get; set; }
        public string Naam { get; set; }
    }
}
