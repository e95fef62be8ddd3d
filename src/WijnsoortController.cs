/*
 * Exposes the Wijn_soort table over HTTP through Dapper on the injected connection. Reads list
 * every wine type, with column aliases mapping onto Wijnsoort. Create inserts only the posted
 * name, and delete removes a row by id.
 */
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using System.Linq;
using CyveVia.Models;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class WijnsoortController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;

        public WijnsoortController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Wijnsoort>>> GetAllWijnsoorten()
        {
            var sql = @"SELECT wijnsoort_id Id, naam Naam FROM Wijn_soort";

            return _dbConnection.Query<Wijnsoort>(sql).ToList();
        }

        [HttpPost("create")]
        public async Task<IActionResult> CreateWijnsoort([FromBody] Wijnsoort wijnsoortParam)
        {
            string sql = "INSERT INTO Wijn_soort (naam) Values (@Naam);";

            var affectedRows = _dbConnection.Execute(sql, wijnsoortParam);

            // The response body is the affected row count, normally 1, not the new row's id.
            return Ok(affectedRows);
        }

        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteWijnsoort(int id)
        {
            string sql = "DELETE FROM Wijn_soort WHERE wijnsoort_id = @Id";

            // The result is not checked, so an id that matches no row still gets 200 OK.
            _dbConnection.Execute(sql, new { Id = id });

            return Ok();
        }
    }
}
