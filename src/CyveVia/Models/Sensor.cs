/*
 * Sensor on a vat, with its type, its pin (Aansluitpin) and an availability flag. Vat and
 * SensorType hold joined rows.
 */
using System;

namespace CyveVia.Models
{
    public class Sensor
    {
        public int Id { get; set; }
        public int VatId { get; set; }
        public int SensorTypeId { get; set; }
        public int Aansluitpin { get; set; }
        public bool Beschikbaar { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public Vat Vat { get; set; }
        public SensorType SensorType { get; set; }
    }
}
