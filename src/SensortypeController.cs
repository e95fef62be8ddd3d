/*
 * Serves a read-only HTTP GET that lists every row of the Sensortype table as SensorType objects,
 * queried through Dapper on the injected connection.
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
    public class SensortypeController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;
        public SensortypeController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<SensorType>>> GetAllSensorTypes()
        {
            // The snake_case columns are aliased to property names, while naam, eenheid and
            // kommagetal rely on Dapper matching column names to properties without regard to
            // case.
            return _dbConnection.Query<SensorType>("SELECT sensor_type_id Id, naam, eenheid, kommagetal, tijdsinterval_sec TijdsIntervalSec, aanmaak_datum AanmaakDatum, update_datum UpdateDatum FROM Sensortype").ToList();
        }
    }
}
