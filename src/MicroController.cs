/*
 * Provides list, create and delete endpoints for the Raspi table through Dapper on one injected
 * connection. Each endpoint issues a single SQL statement and returns its result with no further
 * checks.
 */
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
using System.Net.Http.Headers;
using System.Collections;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]

    public class MicroController: ControllerBase
    {
       private readonly IDbConnection _dbConnection;

        public MicroController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }


       [HttpGet]
        public async Task<ActionResult<IEnumerable<Microcontroller>>> GetAllMicrocontrollers(){
            // raspi_id is aliased to Id, while naam and ip map onto the model by matching name.
            string sql = "SELECT `raspi_id` Id, `naam`, `ip` FROM `Raspi`";
            
            return _dbConnection.Query<Microcontroller>(sql).ToList();                    
        }

        [HttpPost("create")]
        public async Task<IActionResult> CreateMicrocontroller([FromBody]Microcontroller microParam)
        {

            string sql = "INSERT INTO Raspi (naam, ip) Values (@Naam, @Ip);";

            // Execute returns the number of inserted rows, normally 1, which is sent back as the
            // response body.
            int affectedRows = _dbConnection.Execute(sql, microParam);

            return Ok(affectedRows);
        }

        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteMicro(int id)
        {
            string sql = "DELETE FROM `Raspi` WHERE `raspi_id` = @Id";

            // The delete returns 200 whether or not a row with that id existed.
            _dbConnection.Execute(sql, new {Id=id});

            return Ok();
        }



    }
}
