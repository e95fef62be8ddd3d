/*
 * Vat record with a label, a remark, and flags for availability, online state and manual mode.
 * RaspiId and PoortId point to its device and its port, whose rows Microcontroller and RaspiPoort
 * hold when joined.
 */
using System;

namespace CyveVia.Models
{
    public class Vat
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string Opmerking { get; set; }
        public bool Beschikbaar { get; set; }
        public bool Online { get; set; }
        public bool Manueel { get; set; }
        public int RaspiId { get; set; }
        public int PoortId { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public DateTime UpdateDatum { get; set; }
        public Microcontroller Microcontroller { get; set; }
        public RaspiPoort RaspiPoort { get; set; }
    }
}
