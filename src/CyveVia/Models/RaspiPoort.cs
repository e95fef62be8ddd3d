/*
 * Port row that a vat refers to by PoortId; Poort is its number.
 */
namespace CyveVia.Models
{
    public class RaspiPoort
    {
        public int Id { get; set; }
        public int Poort { get; set; }
    }
}
