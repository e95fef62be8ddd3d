/*
 * Notification for a user, raised by an alarm. Bevestig marks it as confirmed, and Gebruiker and
 * Alarm hold joined rows.
 */
using System;

namespace CyveVia.Models
{
    public class Melding
    {
        public int Id { get; set; }
        public int GebruikerId { get; set; }
        public int AlarmId { get; set; }
        public string Boodschap { get; set; }
        public bool Bevestig { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public Gebruiker Gebruiker { get; set; }
        public Alarm Alarm { get; set; }
    }
}
