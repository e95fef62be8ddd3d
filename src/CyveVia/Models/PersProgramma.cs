/*
 * Press programme record: a description plus creation and update timestamps.
 */
using System;

namespace CyveVia.Models
{
    public class PersProgramma
    {
        public int Id { get; set; }
        public string Omschrijving { get; set; }
        public DateTime AanmaakDatum { get; set; }
        public DateTime UpdateDatum { get; set; }
    }
}
