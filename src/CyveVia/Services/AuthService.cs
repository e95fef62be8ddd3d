/*
 * Reads and writes user rows with Dapper on the scoped connection. Authenticate loads a user by
 * email and checks the password against the stored hash and salt. Register hashes a new password,
 * inserts the user and writes the new id back onto the same object.
 */
using System;
using System.Data;
using System.Linq;
using Dapper;
using CyveVia.Extensions;
using CyveVia.Models;

namespace CyveVia.Services
{
    public class AuthService : IAuthService
    {
        private readonly IDbConnection _dbConnection;

        public AuthService(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public Gebruiker Authenticate(string email, string password)
        {
            // The aliases map snake_case columns onto property names; the other columns rely on
            // Dapper's case-insensitive name matching.
            string sql = "SELECT *, gebruiker_id Id, aanmaak_datum AanmaakDatum, hashed_wachtwoord HashedWachtwoord FROM Gebruiker WHERE email = @Email";
            var gebruiker = _dbConnection.Query<Gebruiker>(sql, new {Email = email}).SingleOrDefault();
            // An unknown email and a wrong password both return null, so callers cannot tell them
            // apart.
            if (gebruiker == null || !PasswordHashProvider.Verify(password, gebruiker.HashedWachtwoord, gebruiker.Salt)) return null;
            return gebruiker;
        }

        public void Register(Gebruiker gebruiker)
        {
            var data = PasswordHashProvider.CreateHash(gebruiker.Wachtwoord);
            gebruiker.HashedWachtwoord = data.HashedPassword;
            gebruiker.Salt = data.Salt;
            gebruiker.Actief = true;
            gebruiker.AanmaakDatum = DateTime.Now;
            string sql = "INSERT INTO Gebruiker (email, voornaam, achternaam, telefoonnummer, rol, actief, aanmaak_datum, hashed_wachtwoord, salt) " +
                         "VALUES (@Email, @Voornaam, @Achternaam, @Telefoonnummer, @Rol, @Actief, @AanmaakDatum, @HashedWachtwoord, @Salt); SELECT LAST_INSERT_ID();";
            // The batch ends with SELECT LAST_INSERT_ID(), so the single value returned is the new
            // row's id from the same connection.
            gebruiker.Id = _dbConnection.Query<int>(sql, gebruiker).Single();
        }
    }
}
