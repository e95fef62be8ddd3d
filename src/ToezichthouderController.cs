/*
 * Exposes REST endpoints over the Toezichthouder table, each running hand-written SQL through
 * Dapper on the injected connection. The read endpoints join each period to its Gebruiker and map
 * the columns into a Toezichthouder with its Gebruiker attached. Create and update both require a
 * user id, a start date and an end date. Both then check that the user is active and push the end
 * date one day forward before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using System.Data;
using CyveVia.Models;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ToezichthouderController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;

        public ToezichthouderController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Toezichthouder>>> GetAllToezichthouder()
        {
            string sql = @"SELECT t.toezichthouder_id Id, t.niveau Niveau, t.gebruiker_id GebruikerId, t.start_datum StartDatum, t.eind_datum EindDatum, 
                                g.gebruiker_id Id, g.email Email, g.voornaam Voornaam, g.achternaam Achternaam, g.telefoonnummer Telefoonnummer, g.rol Rol, g.aanmaak_datum AanmaakDatum, g.actief Actief
                                FROM Toezichthouder AS t 
                                LEFT JOIN Gebruiker AS g on g.gebruiker_id = t.gebruiker_id
                                WHERE g.actief = true AND t.eind_datum >= NOW()
                                ORDER BY t.eind_datum DESC";

            // Dapper splits each row at the aliased Id columns, so the Gebruiker object starts at
            // g.gebruiker_id and the lambda attaches it to its Toezichthouder.
            return (await _dbConnection.QueryAsync<Toezichthouder, Gebruiker, Toezichthouder>(sql, (toezichthouder, gebruiker) => {
                    toezichthouder.Gebruiker = gebruiker;
                    return toezichthouder;
                }, splitOn: "Id, Id")).ToList();
        }

        [HttpGet("GetAllBetweenNowDate")]
        public async Task<ActionResult<IEnumerable<Toezichthouder>>> GetAllToezichthouderBetweenNowDate()
        {
            string sql = @"SELECT t.toezichthouder_id Id, t.niveau Niveau, t.gebruiker_id GebruikerId, t.start_datum StartDatum, t.eind_datum EindDatum, g.gebruiker_id Id, g.voornaam Voornaam, g.achternaam Achternaam
                FROM Toezichthouder AS t
                LEFT JOIN Gebruiker AS g on g.gebruiker_id = t.gebruiker_id
                WHERE CURRENT_DATE between start_datum and eind_datum";

            return (await _dbConnection.QueryAsync<Toezichthouder, Gebruiker, Toezichthouder>(sql, (toezichthouder, gebruiker) => {
                    toezichthouder.Gebruiker = gebruiker;
                    return toezichthouder;
            }, splitOn: "Id, Id")).ToList();
        }

        [HttpPost("create")]
        public async Task<IActionResult> AddToezichthouder([FromBody]Toezichthouder toezichthouderParam){

            // All three fields are required; a missing one yields 400 before the database is
            // touched.
            if (!(toezichthouderParam.GebruikerId != null && toezichthouderParam.StartDatum != null && toezichthouderParam.EindDatum != null))
                return BadRequest(new { message = "Gegevens onvolledig" });

            

            string sql = "SELECT actief FROM Gebruiker WHERE gebruiker_id = @GebruikerId";
                // FirstOrDefault yields false when no Gebruiker row matches, so an unknown user id
                // is rejected with the same inactive message.
                bool actief = _dbConnection.Query<bool>(sql, new { toezichthouderParam.GebruikerId }).FirstOrDefault();

                if(actief == false)
                return BadRequest(new { message = "Gebruiker zijn account is niet actief" });

                // New periods always start at level 0, whatever the client sent.
                toezichthouderParam.Niveau = 0;
                // An end date at midnight of day D is stored as midnight of D+1. This keeps the
                // whole of day D inside the eind_datum >= NOW() filter in GetAllToezichthouder.
                toezichthouderParam.EindDatum = toezichthouderParam.EindDatum.Value.AddDays(1.0);
                sql = @"INSERT INTO Toezichthouder (niveau, gebruiker_id, start_datum, eind_datum) VALUES (@Niveau, @GebruikerId, @StartDatum, @EindDatum); SELECT LAST_INSERT_ID()";
                // LAST_INSERT_ID in the same batch returns the generated toezichthouder_id, which
                // becomes the response body.
                int id = _dbConnection.Query<int>(sql, toezichthouderParam).Single();
                
            return Ok(id);
        }

         [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteToezichthouder(int id)
        {
            string sql = @"DELETE FROM Toezichthouder WHERE toezichthouder_id = @Id";
            // The result is not checked, so a nonexistent id still returns 200.
            _dbConnection.Execute(sql, new
            {
                Id = id,

            });
            
            return Ok();
        }


        [HttpPut("update")]
        public async Task<IActionResult> UpdateToezichthouder([FromBody]Toezichthouder toezichthouderParam)
        {
            if(!(toezichthouderParam.GebruikerId != null && toezichthouderParam.StartDatum != null && toezichthouderParam.EindDatum != null))
                return BadRequest(new { message = "Gegevens onvolledig" });


                string sql = "SELECT actief FROM Gebruiker WHERE gebruiker_id = @GebruikerId";
                bool actief = _dbConnection.Query<bool>(sql, new { toezichthouderParam.GebruikerId }).FirstOrDefault();

                if(actief == false)
                return BadRequest(new { message = "Gebruiker zijn account is niet actief" });

            // The day is added again on every update, so the client must send the end date as the
            // user entered it. Sending back a stored value would move it one more day.
            toezichthouderParam.EindDatum = toezichthouderParam.EindDatum.Value.AddDays(1.0);
            // Niveau is not part of the SET list, so updates keep the stored level.
            sql = @"UPDATE Toezichthouder SET gebruiker_id = @GebruikerId, start_datum = @StartDatum, eind_datum = @EindDatum WHERE toezichthouder_id = @Id;";

            _dbConnection.Execute(sql, toezichthouderParam);
            
            return Ok();
            
        }
    }
}
