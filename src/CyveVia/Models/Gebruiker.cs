/*
 * User record in the shape the API serializes.
 */
using System;
using System.Text.Json.Serialization;

namespace CyveVia.Models
{
    public class Gebruiker
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Voornaam { get; set; }
        public string Achternaam { get; set; }
        public string Telefoonnummer { get; set; }
        public string Rol { get; set; }
        public bool Actief { get; set; }
        public DateTime AanmaakDatum { get; set; }
        /// <summary>
        /// Wachtwoord is read from incoming JSON but never written out, so a plain password that is
        /// sent is not echoed back.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWriting)]
        public string Wachtwoord { get; set; }
        /// <summary>
        /// Hash and salt stay out of JSON in both directions; AuthService sets them.
        /// </summary>
        [JsonIgnore]
        public string HashedWachtwoord { get; set; }
        [JsonIgnore]
        public string Salt { get; set; }
    }
}
