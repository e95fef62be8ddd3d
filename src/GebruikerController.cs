/*
 * Manages users: registration, lookup, login, the role list, deletion, toggling the active flag
 * and profile updates. The injected IAuthService registers and authenticates users. This
 * controller calls PasswordHashProvider directly only when a profile update carries a new
 * password. The private EmailExist check backs both registration and update, so that one e-mail
 * address is not shared by two users. Registering, deleting, archiving and updating require an
 * authenticated caller, while reading users, logging in and listing roles do not.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CyveVia.Extensions;
using CyveVia.Models;
using CyveVia.Services;

namespace CyveVia.Controllers
{

    [Route("api/[controller]")]
    [ApiController]
    public class GebruikerController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;
        private IAuthService _authService;

        public GebruikerController(IDbConnection dbConnection, IAuthService authService)
        {
            _dbConnection = dbConnection;
            _authService = authService;
        }

        [Authorize]
        [HttpPost("create")]
        public async Task<IActionResult> RegistrerenAsync([FromBody] Gebruiker gebruikerParam)
        {
            // Every field must be present; only null is rejected, so an empty string passes.
            if (gebruikerParam.Email == null || gebruikerParam.Voornaam == null || gebruikerParam.Achternaam == null ||
                gebruikerParam.Wachtwoord == null || gebruikerParam.Telefoonnummer == null || gebruikerParam.Rol == null)
                return BadRequest(new {message = "Gegevens onvolledig"});

            // The checks run in order, so a duplicate e-mail is reported before an unknown role.
            if (EmailExist(gebruikerParam.Email)) return BadRequest(new {message = "Email adres bestaat al"});
            
            if(!Rol.Exist(gebruikerParam.Rol)) return BadRequest(new {message = "Rol bestaat niet"});
            
            _authService.Register(gebruikerParam);
            return Ok(gebruikerParam);
        }
        
        /// <summary>
        /// Counts users with this e-mail whose id differs from the given one. On registration the
        /// default 0 lets every existing user count, and on update the user's own row is skipped.
        /// Returns true only when exactly one row matches.
        /// </summary>
        private bool EmailExist(string email, int id = 0) // Check of het opgegeven emailadres al voorkomt bij een andere gebruiker in de database
        {
            string sql = "SELECT * FROM Gebruiker WHERE email = @Email AND gebruiker_id <> @Id";
            if (_dbConnection.Query<Gebruiker>(sql, new {Email = email, Id = id}).Count() == 1) return true;
            return false;
        }
      
    [HttpGet]
        public async Task<ActionResult<IEnumerable<Gebruiker>>> GetAllgebruikers()
        {
            var sql =
                "SELECT *,gebruiker_id Id, aanmaak_datum AanmaakDatum FROM Gebruiker";
            return _dbConnection.Query<Gebruiker>(sql).ToList();
        }
        
        [HttpGet("{id}")]
        public async Task<ActionResult<Gebruiker>> GetGebruikerById(int id)
        {
            var sql =
                "SELECT *,gebruiker_id Id, aanmaak_datum AanmaakDatum FROM Gebruiker WHERE gebruiker_id = @Id";
            // SingleOrDefault gives null for an unknown id, which ASP.NET Core sends by default as
            // 204 No Content instead of 404.
            return _dbConnection.Query<Gebruiker>(sql, new {Id = id}).SingleOrDefault();
        }

        [HttpPost("authenticate")]
        public IActionResult Authenticate([FromBody]Gebruiker gebruikerParam)
        {
            // A null result gives the controller no way to tell an unknown e-mail from a wrong
            // password, so one message covers both.
            var gebruiker = _authService.Authenticate(gebruikerParam.Email, gebruikerParam.Wachtwoord);
            if (gebruiker == null)
            {
                return BadRequest(new {message = "Email of wachtwoord is incorrect."});   
            }
            // The active check runs after the credential check, so the archived message is only
            // returned for correct credentials.
            if (gebruiker.Actief == false)
            {
                return BadRequest(new {message = "Gebruiker is op inactive gezet."});
            }
            return Ok(gebruiker);
        }
        
        [HttpGet("rollen")]
        public async Task<ActionResult<IEnumerable<string>>> GetAllgebruikerRollen()
        {
            // Fixed list returned as is, not read from the database.
            return new string[]
            {
                "gast",
                "personeel",
                "administrator"
            };
        }
        [Authorize]
        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteGebruiker(int id)
        {
            string sql = "DELETE FROM `Gebruiker` WHERE `gebruiker_id` = @Id";
            _dbConnection.Execute(sql, new {Id = id});
            return Ok();
        }
        [Authorize]
        [HttpPut("archiveer")]
        public async Task<IActionResult> ArchiveerGebruiker([FromBody] Gebruiker gebruiker)
        {
            string sql = "UPDATE Gebruiker SET actief = @Actief WHERE gebruiker_id = @Id; ";
            // Stores the opposite of the Actief value sent, so the client must send the current
            // state: sending true archives the user and sending false reactivates them.
            _dbConnection.Execute(sql, new {Actief = !gebruiker.Actief, gebruiker.Id});
            return Ok("");
        }
      
        [Authorize]
        [HttpPut]
        public async Task<IActionResult> UpdateGebruiker(Gebruiker gebruiker)
        {
            if (EmailExist(gebruiker.Email, gebruiker.Id)) return BadRequest(new {message = "Email adres bestaat al"});
            
            // A supplied password is hashed with a new salt, and both are stored. This branch
            // leaves actief unchanged. The branch without a password writes actief and keeps the
            // stored hash.
            if (gebruiker.Wachtwoord != null)
            {
                var data = PasswordHashProvider.CreateHash(gebruiker.Wachtwoord);
                gebruiker.HashedWachtwoord = data.HashedPassword;
                gebruiker.Salt = data.Salt;
                string sql = "UPDATE Gebruiker SET gebruiker_id = @Id, voornaam = @Voornaam, achternaam = @Achternaam, email = @Email, rol = @Rol, telefoonnummer = @Telefoonnummer, hashed_wachtwoord = @HashedWachtwoord, salt = @Salt WHERE gebruiker_id = @Id;";
                _dbConnection.Execute(sql, gebruiker);
            }
            else
            {
                string sql = "UPDATE Gebruiker SET gebruiker_id = @Id, voornaam = @Voornaam, achternaam = @Achternaam, email = @Email, rol = @Rol, telefoonnummer = @Telefoonnummer, actief = @Actief WHERE gebruiker_id = @Id;";
                _dbConnection.Execute(sql, gebruiker);
            }

            return Ok("");
        }
    }

}
