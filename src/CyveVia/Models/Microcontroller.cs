/*
 * Device row with a name and an IP, joined to a vat through RaspiId.
 */
namespace CyveVia.Models
{
    public class Microcontroller
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public string Ip { get; set; }
    }
}
