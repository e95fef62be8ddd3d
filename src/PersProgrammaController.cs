using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CyveVia.Models;
using CyveVia.Auth;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PersProgrammaController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;
        public PersProgrammaController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Gets all Persprogrammas
        /// </summary>
        /// <returns>An <see cref="IActionResult" /> containing the Persprogrammas.</returns>
        [HttpGet]
        public async Task<ActionResult<IEnumerable<PersProgramma>>> GetAllPersprogrammas()
        {
            // The aliases map snake_case columns onto the model's property names. The unaliased
            // omschrijving binds by name, because Dapper matches column names case-insensitively.
            return _dbConnection.Query<PersProgramma>("SELECT `pers_programma_id` Id, `omschrijving`, `aanmaak_datum` AanmaakDatum, `update_datum` UpdateDatum FROM `Pers_programma`").ToList();
        }
        /// <summary>
        /// Creates a new Persprogramma
        /// </summary>
        /// <param name="persParam">Contains the data for a new Persprogramma.</param>
        /// <returns>An <see cref="IActionResult" />.</returns>
        [HttpPost("create")]
        public async Task<IActionResult> CreatePersProgramma([FromBody] PersProgramma persParam)
        {
            // Both timestamps are set on the server, so any values the client sends for them are
            // overwritten.
            persParam.UpdateDatum = DateTime.Now;
            persParam.AanmaakDatum = DateTime.Now;

            // The id column is not inserted. The @ parameters bind to the same-named properties of
            // persParam.
            var sql = "INSERT INTO Pers_programma (omschrijving, aanmaak_datum, update_datum) Values (@Omschrijving, @AanmaakDatum, @UpdateDatum);";
            var affectedRows = _dbConnection.Execute(sql, persParam);
            // The body is the affected row count, 1 for this single-row insert, not the new id.
            return Ok(affectedRows);
        }

        /// <summary>
        /// Deletes persprogramma based on Id
        /// </summary>
        /// <param name="id">The id of the persprogramma.</param>
        /// <returns>Task IActionResult</returns>
        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeletePersprogramma(int id)
        {
            var sql = "DELETE FROM `Pers_programma` WHERE `pers_programma_id` = @Id";
            // An id with no matching row deletes nothing and still returns 200.
            _dbConnection.Execute(sql, new { Id = id });

            return Ok();
        }

    }
}
