/*
 * Alarm row on a sensor: Activatiewaarde is its value and GroterDan its direction. Sensor holds
 * the joined sensor row when a query fills it.
 */
using System;

namespace CyveVia.Models
{
    public class Alarm
    {
        public int Id { get; set; }
        public int SensorId { get; set; }
        public double Activatiewaarde { get; set; }
        public bool GroterDan { get; set; }
        public bool Standaard { get; set; }
        public bool Actief { get; set; }
        public bool Bevestig { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public DateTime UpdateDatum { get; set; }
        public Sensor Sensor { get; set; }
    }
}
