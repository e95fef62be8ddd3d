/*
 * Lists, creates and deletes grape varieties in the Druivensoort table through Dapper on an
 * injected connection. Reads alias the columns to the model's property names. On create, both
 * timestamps are set on the server and overwrite whatever the client sent.
 */
using System;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using CyveVia.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CyveVia.Controllers
{

    [Route("api/[controller]")]
    [ApiController]
    public class DruivensoortController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;
        
        public DruivensoortController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }
        
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Druivensoort>>> GetAllDruivensoorten()
        {
            // beschrijving and naam need no alias because they differ from the property names only
            // in case, which Dapper ignores when mapping.
            var sql =
                "SELECT `druiven_soort_id` Id, `beschrijving`, `naam`, `aanmaak_datum` AanmaakDatum, `update_datum` UpdateDatum FROM `Druivensoort`";
            return _dbConnection.Query<Druivensoort>(sql).ToList();
        }
        
        [HttpPost("create")]
        public async Task<IActionResult> CreateDruivensoort([FromBody] Druivensoort druifParam)
        {
            druifParam.UpdateDatum = System.DateTime.Now;
            druifParam.AanmaakDatum = System.DateTime.Now;
            string sql = "INSERT INTO Druivensoort (beschrijving, naam, aanmaak_datum, update_datum) " +
                         "Values (@Beschrijving, @Naam, @AanmaakDatum, @UpdateDatum);";
            var affectedRows = _dbConnection.Execute(sql, druifParam);
            // Responds with the number of inserted rows, which is 1 for this single-row insert,
            // and not with the new record or its id.
            return Ok(affectedRows);
        }
        
        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteDruivensoort(int id)
        {
            string sql = "DELETE FROM `Druivensoort` WHERE `druiven_soort_id` = @Id";
            _dbConnection.Execute(sql, new {Id = id});
            // Answers Ok even when no row had this id, since the affected row count is not
            // checked.
            return Ok();
        }

    }

}
