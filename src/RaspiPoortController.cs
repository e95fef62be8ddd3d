/*
 * Serves a read-only HTTP GET that returns every row of the Raspi_poort table as RaspiPoort
 * objects, read through Dapper on the injected database connection.
 */
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CyveVia.Models;
using CyveVia.Auth;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class RaspiPoortController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;
        public RaspiPoortController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Gets all Raspi poorten
        /// </summary>
        /// <returns>An <see cref="IActionResult" /> containing the poorten.</returns>
        [HttpGet]
        public async Task<ActionResult<IEnumerable<RaspiPoort>>> GetAllRaspiPoorten()
        {
            // Aliases poort_id as Id so Dapper can fill the Id property, while poort maps by its
            // own name; an empty table yields an empty list.
            return _dbConnection.Query<RaspiPoort>("SELECT `poort_id` Id, `poort` FROM `Raspi_poort`").ToList();
        }
    }
}
