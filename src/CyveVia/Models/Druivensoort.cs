/*
 * Grape variety record with a name, a description and creation and update timestamps.
 */
using System;

namespace CyveVia.Models
{
    public class Druivensoort
    {
        public int Id { get; set; }
        public string Naam { get; set; }
        public string Beschrijving { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public DateTime UpdateDatum { get; set; }
    }
}
