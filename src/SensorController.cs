/*
 * Exposes HTTP endpoints over the Sensor table through Dapper, with all actions sharing one
 * injected connection. Two reads join each sensor to its sensortype, and one also to its vat.
 * Dapper's multi-mapping cuts each row into separate objects, which a lambda then attaches to the
 * sensor. Other actions insert a sensor, delete one by id, and switch the availability of a batch
 * of sensors after checking the vat of the first one.
 */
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
    public class SensorController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;
        public SensorController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        /// <summary>
        /// Gets all sensors
        /// </summary>
        /// <returns>An <see cref="IActionResult" /> containing data about the sensors, the sensortype and the vat</returns>
        [HttpGet]
        public async Task<ActionResult<IEnumerable<Sensor>>> GetAllSensorenWithSensorTypeAndVat()
        {
            // Dapper cuts each row into Sensor, Vat and SensorType at columns named Id, so the
            // aliases must keep the order sensor, vat, sensortype. Because of the LEFT JOINs, a
            // sensor without a matching vat or type is still returned.
            return _dbConnection.Query<Sensor, Vat, SensorType, Sensor>(
                @"SELECT *,
                s.sensor_id Id, s.vat_id VatId, s.sensor_type_id SensorTypeId, s.aansluitpin Aansluitpin, s.beschikbaar Beschikbaar, s.aanmaak_datum AanmaakDatum,
                v.vat_id Id, v.label Label, st.sensor_type_id Id, st.naam Naam, st.eenheid Eenheid
                FROM Sensor AS s
                LEFT JOIN Vat as v ON s.vat_id = v.vat_id
                LEFT JOIN Sensortype as st ON s.sensor_type_id = st.sensor_type_id",
                (sensor, vat, sensortype) => {
                    // Attaches the split-off vat and sensortype to their sensor, so each row
                    // yields one linked Sensor.
                    sensor.Vat = vat;
                    sensor.SensorType = sensortype;
                    return sensor;
                },
                splitOn: "Id, Id, Id").ToList();
        }

        [HttpGet("byVatId/{vatId}")]
        public async Task<ActionResult<IEnumerable<Sensor>>> GetSensorenWithSensorTypeByvatId(int vatId)
        {
            // Both tables carry an AanmaakDatum alias, and each lands in its own object because it
            // sits on its own side of the Id split.
            string sql = @"SELECT s.sensor_id Id, vat_id VatId, s.sensor_type_id SensorTypeId, s.aansluitpin Aansluitpin, s.beschikbaar Beschikbaar, s.aanmaak_datum AanmaakDatum,
                            st.sensor_type_id Id, st.naam Naam, st.eenheid Eenheid, st.kommagetal Kommagetal, st.tijdsinterval_sec TijdsIntervalSec, st.aanmaak_datum AanmaakDatum, st.update_datum UpdateDatum
                            FROM Sensor as s
                            LEFT JOIN Sensortype as st ON st.sensor_type_id=s.sensor_type_id WHERE s.vat_id = @VatId";

            // The parameter object follows the map lambda, so @VatId limits the result to the
            // sensors of one vat; an unknown vat gives an empty list.
            return _dbConnection.Query<Sensor, SensorType, Sensor>(
                sql,
                (sensor, sensorType) => {
                    sensor.SensorType = sensorType;
                    return sensor;
                },
                new { VatId = vatId },
                splitOn: "Id, Id").ToList();
        }

        [HttpPost("multipleStatusUpdate")]
        public async Task<IActionResult> UpdateSensoren([FromBody] List<Sensor> sensoren)
        {
            // An empty batch returns Ok with an empty string before any database call is made.
            if (sensoren.Count == 0) return Ok("");
            var sql = "SELECT beschikbaar FROM Vat WHERE vat_id = @VatId";
            // Only the first sensor's VatId is checked. If no Vat row matches, FirstOrDefault
            // yields false and the request is refused.
            var actief = _dbConnection.Query<bool>(sql, new { VatId = sensoren[0].VatId }).FirstOrDefault();

            if (!actief) return BadRequest(new { message = "Vat is al in gebruik" });

            foreach (var sensor in sensoren)
            {
                // Only each sensor's Beschikbaar and Id reach the statement, so any other fields
                // in the body are ignored.
                sql = "UPDATE Sensor SET beschikbaar = @Beschikbaar WHERE sensor_id = @Id;";
                _dbConnection.Execute(sql, sensor);
            }
            return Ok("");
        }


        /// <summary>
        /// Creates a new Sensor
        /// </summary>
        /// <param name="sensorParam">Contains the data for a new Sensor.</param>
        /// <returns>Task IActionResult</returns>
        [HttpPost("create")]
        public async Task<IActionResult> CreateSensor([FromBody] Sensor sensorParam)
        {
            // The creation time is set on the server and overwrites any value the client sent.
            sensorParam.AanmaakDatum = DateTime.Now;

            var sql = "INSERT INTO Sensor (vat_id, sensor_type_id, aansluitpin, beschikbaar, aanmaak_datum) Values (@VatId, @SensorTypeId, @Aansluitpin, @Beschikbaar, @AanmaakDatum);";
            var affectedRows = _dbConnection.Execute(sql, sensorParam);
            // Responds with the affected row count, which is 1 for a single successful insert.
            return Ok(affectedRows);
        }

        /// <summary>
        /// Deletes sensor based on Id
        /// </summary>
        /// <param name="id">The id of the sensor.</param>
        /// <returns>Task IActionResult</returns>
        [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteSensor(int id)
        {
            var sql = "DELETE FROM `Sensor` WHERE `sensor_id` = @Id";
            _dbConnection.Execute(sql, new { Id = id });

            // Answers Ok whether or not a row matched, since the affected count returned by
            // Execute is discarded.
            return Ok();
        }

    }
}
