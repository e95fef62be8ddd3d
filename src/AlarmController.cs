/*
 * Serves the alarm endpoints over an injected database connection. SQL aliases map the snake_case
 * columns onto Alarm properties so Dapper can bind them. Reading returns only the alarms flagged
 * as standard. Creating works as an upsert per sensor and direction: it looks up the sensor's
 * existing above-threshold and below-threshold alarms, switches every alarm of that sensor off,
 * then either inserts a new alarm or rewrites the first matching one. After the call, the alarm it
 * touched is the only active alarm of that sensor.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using CyveVia.Models;
using Dapper;
using Microsoft.AspNetCore.Mvc;


namespace CyveVia.Controllers
{

    [Route("api/[controller]")]
    [ApiController]
    public class AlarmController : ControllerBase
    {
        /// <summary>
        /// Injected connection shared by every action; the controller never opens or disposes it
        /// itself.
        /// </summary>
        private readonly IDbConnection _dbConnection;


        public AlarmController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet("getStandaard")]
        public async Task<ActionResult<IEnumerable<Alarm>>> GetStandaard()
        {
            // DISTINCT drops duplicate rows, and each alias matches an Alarm property name because
            // Dapper binds columns by name.
            var sql =
                "SELECT DISTINCT alarm_id Id, sensor_id SensorId, activatiewaarde Activatiewaarde, groter_dan GroterDan, standaard Standaard, aanmaak_datum AanmaakDatum, update_datum UpdateDatum " +
                "FROM Alarm WHERE standaard = 1";
            return _dbConnection.Query<Alarm>(sql).ToList();
        }

        [HttpPost("create")]
        public async Task<IActionResult> AddAlarm([FromBody] Alarm alarmParam)
            {
                // Both lookups filter only on sensor and direction, not on actief, so inactive
                // alarms also count as existing; the aliases after SELECT * fill Id and GroterDan.
                string checkSqlBijWaardeGroterDan = "SELECT *, alarm_id Id, groter_dan GroterDan FROM Alarm " +
                                               "WHERE sensor_id = @SensorId " +"AND groter_dan = 1";
                string checkSqlBijWaardeKleinerDan = "SELECT *, alarm_id Id, groter_dan GroterDan FROM Alarm " +
                                                    "WHERE sensor_id = @SensorId " +"AND groter_dan = 0";
                // Dapper takes @SensorId from the property of the same name on alarmParam.
                var listWhereAlarmHaveSensorIDanGroterDan = _dbConnection.Query<Alarm>(checkSqlBijWaardeGroterDan, alarmParam).ToList();
                var listWhereAlarmHaveSensorIDanKleinerDan = _dbConnection.Query<Alarm>(checkSqlBijWaardeKleinerDan, alarmParam).ToList();
                // Deactivates every alarm of the sensor in both directions; at most one of them is
                // switched back on below.
                string sqlActiefUpdate = "UPDATE Alarm SET actief = 0 WHERE sensor_id = @SensorId";
                _dbConnection.Execute(sqlActiefUpdate, alarmParam);
                
                // Inserts only when the sensor has no alarm in the requested direction. For
                // example, GroterDan true with an empty above-threshold list inserts, even if
                // below-threshold alarms exist.
                if ((alarmParam.GroterDan ? listWhereAlarmHaveSensorIDanGroterDan : listWhereAlarmHaveSensorIDanKleinerDan).Count == 0)
                {
                    alarmParam.AanmaakDatum = System.DateTime.Now;
                    alarmParam.UpdateDatum = System.DateTime.Now;
                    // New alarms start unconfirmed and active; standaard is not in the column
                    // list, so it is not written here.
                    alarmParam.Bevestig = false;
                    alarmParam.Actief = true;
                    string sql =
                        "INSERT INTO Alarm (sensor_id, activatiewaarde, groter_dan, actief, bevestig, aanmaak_datum, update_datum) " +
                        "VALUES (@SensorId, @Activatiewaarde, @GroterDan, @Actief, @Bevestig, @AanmaakDatum, @UpdateDatum);";
                    _dbConnection.Execute(sql, alarmParam);
                }
                // Example: sensor 5 has above-threshold alarm 12, and the request posts GroterDan
                // true with Activatiewaarde 30. Alarm 12 is set to 30 and made active again. If
                // several rows match, only the first one in the list is changed.
                if (listWhereAlarmHaveSensorIDanGroterDan.Count >= 1 && alarmParam.GroterDan == true)
                {
                    alarmParam.UpdateDatum = System.DateTime.Now;
                    string sql = "UPDATE Alarm SET activatiewaarde = @Activatiewaarde, actief = 1, " +
                                 "update_datum = @UpdateDatum " +
                                 "WHERE alarm_id = @Id " +"AND groter_dan = 1";
                    // An anonymous object is passed because Id must come from the stored row, not
                    // from the request.
                    _dbConnection.Execute(sql, new {alarmParam.Activatiewaarde, alarmParam.UpdateDatum, Id = listWhereAlarmHaveSensorIDanGroterDan[0].Id});
                }
                if (listWhereAlarmHaveSensorIDanKleinerDan.Count >= 1 && alarmParam.GroterDan == false)
                {
                    alarmParam.UpdateDatum = System.DateTime.Now;
                    string sql = "UPDATE Alarm SET activatiewaarde = @Activatiewaarde, actief = 1, " +
                                 "update_datum = @UpdateDatum " +
                                 "WHERE alarm_id = @Id " +"AND groter_dan = 0";
                    _dbConnection.Execute(sql, new {alarmParam.Activatiewaarde, alarmParam.UpdateDatum, Id = listWhereAlarmHaveSensorIDanKleinerDan[0].Id});
                }
                // Returns the request body carrying the dates and flags set above.
                return Ok(alarmParam);

                
            }
            
            
        }
}
