/*
 * Sensor type with a name, a unit (Eenheid), a Kommagetal flag and an interval in seconds
 * (TijdsIntervalSec).
 */
using System;

namespace CyveVia.Models
{
    public class SensorType
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public string Eenheid { get; set; }
        public bool Kommagetal { get; set; }
        public int TijdsIntervalSec { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public DateTime UpdateDatum { get; set; }
    }
}
