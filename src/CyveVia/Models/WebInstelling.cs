/*
 * Named setting with a string value, one row per setting.
 */
namespace CyveVia.Models
{
    public class WebInstelling
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public string Waarde { get; set; }
    }
}
