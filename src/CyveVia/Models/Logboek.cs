/*
 * Logbook entry that links a user, a press programme, a grape variety, a wine type and a vat, with
 * a remark and a Manueel flag. EindDatum is nullable, so an entry may have no end date. The
 * navigation properties hold joined rows.
 */
using System;

namespace CyveVia.Models
{
    public class Logboek
    {
        public int Id { get; set; }
        public int GebruikerId { get; set; }
        public int PersProgrammaId { get; set; }
        public int DruivensoortId { get; set; }
        public int WijnsoortId { get; set; }
        public int VatId { get; set; }
        public string Opmerking { get; set; }
        public bool Manueel { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public DateTime UpdateDatum { get; set; }
        public DateTime? EindDatum { get; set; }
        public Vat Vat { get; set; }
        public Gebruiker Gebruiker { get; set; }
        public PersProgramma PersProgramma { get; set; }
        public Druivensoort Druivensoort { get; set; }
    }
}
