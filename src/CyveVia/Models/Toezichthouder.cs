/*
 * Supervision slot with a level. GebruikerId and both dates are nullable, so a slot can exist
 * without them.
 */
using System;

namespace CyveVia.Models
{
    public class Toezichthouder
    {
        public int Id { get; set; }
        public int Niveau { get; set; }
        public int? GebruikerId { get; set; }
        public DateTime? StartDatum { get; set; }
        public DateTime? EindDatum { get; set; }
        public Gebruiker Gebruiker { get; set; }
    }
}
