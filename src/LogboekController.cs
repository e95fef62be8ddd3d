/*
 * Exposes HTTP endpoints for logbook entries, backed by Dapper queries on one injected connection.
 * The read endpoint joins each logbook row with its vat, user, press programme and grape variety,
 * and returns them as nested objects. The create endpoint accepts an entry only when its vat is
 * marked available. It then inserts the row, switches the vat and its sensors between manual and
 * sensor mode, and marks the vat as taken so later creates for it are refused.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Dapper;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using CyveVia.Models;
using Microsoft.Extensions.Configuration;
using System.Net.Http;
using System.Text.Json;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]

    public class LogboekController: ControllerBase
    {
        /// <summary>
        /// Injected connection used by every query here; the controller never opens or disposes it.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public LogboekController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Logboek>>> GetAllLogboeken()
        {
            // Each joined table's first column is aliased Id so Dapper can tell where one object
            // ends and the next begins. The other aliases match model property names. LEFT JOIN
            // keeps a logbook row even when a referenced vat, user, programme or variety is
            // missing.
            string sql = "SELECT l.logboek_id Id, l.gebruiker_id GebruikerId, l.pers_programma_id PersProgrammaId, l.druiven_soort_id DruivensoortId, l.opmerkingen Opmerking, l.vat_id VatId, l.aanmaak_datum AanmaakDatum, l.update_datum UpdateDatum, l.eind_datum EindDatum, " +
                          "v.vat_id as Id, v.label as Label, v.opmerking as Opmerking, v.beschikbaar ,  Beschikbaar, v.online as Online, v.aanmaak_datum as AanmaakDatum, v.update_datum as UpdateDatum," +
                          "g.gebruiker_id Id, g.email Email, g.voornaam Voornaam, g.achternaam Achternaam, g.telefoonnummer Telefoonnummer, g.rol Rol, g.aanmaak_datum AanmaakDatum, g.actief Actief," +
                          "p.pers_programma_id Id, p.omschrijving Omschrijving, p.aanmaak_datum AanmaakDatum, p.update_datum UpdateDatum," +
                          "d.druiven_soort_id Id, d.naam Naam, d.beschrijving Beschrijving, d.aanmaak_datum AanmaakDatum, d.update_datum UpdateDatum" +
                          " FROM Logboek AS l" +
                          " LEFT JOIN Vat AS v ON v.vat_id = l.vat_id" +
                          " LEFT JOIN Gebruiker AS g on g.gebruiker_id = l.gebruiker_id" +
                          " LEFT JOIN Pers_programma AS p ON p.pers_programma_id = l.pers_programma_id" +
                          " LEFT JOIN Druivensoort AS d ON d.druiven_soort_id = l.druiven_soort_id"; 

            // Dapper splits each result row at the Id columns into five objects, in SELECT order,
            // and this lambda attaches the four related objects to the logbook before it is
            // returned.
            return _dbConnection.Query<Logboek, Vat, Gebruiker, PersProgramma, Druivensoort, Logboek>(sql, (logboek, vat, gebruiker, persProgramma, druivensoort) => {
                logboek.Vat = vat;
                logboek.Gebruiker = gebruiker;
                logboek.PersProgramma = persProgramma;
                logboek.Druivensoort = druivensoort;
                return logboek;
            }, splitOn: "Id, Id, Id, Id, Id").ToList();
        }

        /// <summary>
        /// Only authenticated callers may create an entry. Opmerking is the only field checked for
        /// presence before the database work starts.
        /// </summary>
        [Authorize]
        [HttpPost("create")]
        public async Task<IActionResult> AddLogboek([FromBody]Logboek logboekParam)
        {
            //controleer als velden invuld zijn
            if(logboekParam.Opmerking == null)
            {
                return BadRequest(new {message="Gegevens onvolledig"});
            }

            // is de vat actief
            string sql = "SELECT beschikbaar FROM Vat WHERE vat_id = @VatId";
            // FirstOrDefault yields false when no Vat row matches, so an unknown VatId is rejected
            // with the same "in use" message as an occupied vat.
            bool actief = _dbConnection.Query<bool>(sql, new { logboekParam.VatId }).FirstOrDefault();
            if (!actief)
            {
                return BadRequest(new { message = "Vat is al in gebruik" });
            }

            // Both timestamps are set here from local server time; any values sent in the body are
            // overwritten.
            logboekParam.AanmaakDatum = DateTime.Now;
            logboekParam.UpdateDatum = DateTime.Now;

            sql = "INSERT INTO Logboek (gebruiker_id, pers_programma_id, druiven_soort_id, opmerkingen, vat_id, aanmaak_datum, update_datum, eind_datum, wijnsoort_id, manueel) VALUES (@GebruikerId, @PersProgrammaId, @DruivensoortId, @Opmerking, @VatId, @AanmaakDatum, @UpdateDatum, @EindDatum, @WijnsoortId, @Manueel);";

            _dbConnection.Execute(sql, logboekParam);

            // Any value other than true takes the else branch. Manual mode flags the vat and makes
            // its sensors unavailable, and sensor mode does the reverse.
            if (logboekParam.Manueel == true)
            {
                sql = "UPDATE Vat SET manueel = 1 WHERE vat_id = @VatId";
                _dbConnection.Execute(sql, new { logboekParam.VatId });

                sql = "UPDATE Sensor SET beschikbaar = 0 WHERE vat_id = @VatId";
                _dbConnection.Execute(sql, new { logboekParam.VatId });
            }
            else
            {
                sql = "UPDATE Vat SET manueel = 0 WHERE vat_id = @VatId";
                _dbConnection.Execute(sql, new { logboekParam.VatId });

                sql = "UPDATE Sensor SET beschikbaar = 1 WHERE vat_id = @VatId";
                _dbConnection.Execute(sql, new { logboekParam.VatId });
            }

            // Marking the vat unavailable last makes the availability check above reject the next
            // create for this vat.
            sql = "UPDATE Vat SET beschikbaar = 0 WHERE vat_id = @VatId";
            _dbConnection.Execute(sql, new { logboekParam.VatId });

            return Ok();

        }
    }

}
