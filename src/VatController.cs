/*
 * Serves REST endpoints over the Vat table through Dapper on the injected connection. The plain
 * queries use SELECT * plus aliases, so snake_case columns also map onto the model's properties.
 * One query joins each Vat to its Raspi and port. Creation fills in timestamps and status flags on
 * the server, inserts the row and reads it back so the response shows the stored values.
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
    public class VatController : ControllerBase
    {
        private readonly IDbConnection _dbConnection;

        public VatController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Vat>>> GetAllVaten()
        {
            // The aliases map snake_case columns such as vat_id and raspi_id onto Id and RaspiId;
            // columns whose names already match come through the *.
            string sql = "SELECT *, vat_id Id, aanmaak_datum AanmaakDatum, raspi_id RaspiId, poort_id PoortId, update_datum UpdateDatum FROM Vat";
            return (await _dbConnection.QueryAsync<Vat>(sql)).ToList();
        }

        [HttpGet("GetAllVatenWithMicroAndPoort")]
        public async Task<ActionResult<IEnumerable<Vat>>> GetAllVatenWithMicroAndPoort()
        {
            string sql = @"SELECT *, v.vat_id Id, v.aanmaak_datum AanmaakDatum, v.raspi_id RaspiId, v.poort_id PoortId, v.update_datum UpdateDatum, r.raspi_id Id, r.naam Naam, r.ip Ip, p.poort_id Id, p.poort poort
                FROM Vat AS v
                LEFT JOIN Raspi as r ON r.raspi_id = v.raspi_id
                LEFT JOIN Raspi_poort as p ON p.poort_id = v.poort_id";
            // The aliased Id columns of r.raspi_id and p.poort_id mark where the Microcontroller
            // and RaspiPoort objects begin in each row.
            return (await _dbConnection.QueryAsync<Vat, Microcontroller, RaspiPoort, Vat>(sql, (vat, microcontroller, raspipoort) => {
                vat.Microcontroller = microcontroller;
                vat.RaspiPoort = raspipoort;
                return vat;
            }, splitOn: "Id, Id, Id")).ToList();
        }

        [HttpGet("getVatenWhereBeschikbaar")]
        public async Task<ActionResult<IEnumerable<Vat>>> GetAllVatenWhereBeschikbaar()
        {
            // Only barrels whose beschikbaar flag equals 1 are returned.
            string sql = "SELECT *, vat_id Id, aanmaak_datum AanmaakDatum, raspi_id RaspiId, poort_id PoortId, update_datum UpdateDatum FROM Vat WHERE beschikbaar = 1";
            return (await _dbConnection.QueryAsync<Vat>(sql)).ToList();
        }

        [HttpPost("create")]
        public async Task<IActionResult> CreateVat([FromBody]Vat vatParam){
            // These values overwrite whatever the client sent: both dates are set to now, the
            // barrel is available and online, and it is not manual.
            vatParam.UpdateDatum = DateTime.Now;
            vatParam.AanmaakDatum = DateTime.Now;
            vatParam.Beschikbaar = true;
            vatParam.Online = true;
            vatParam.Manueel = false;
            string sql = "INSERT INTO Vat (label, opmerking, beschikbaar, online, aanmaak_datum, raspi_id, poort_id, update_datum, manueel) Values (@Label, @Opmerking, @Beschikbaar, @Online, @AanmaakDatum, @RaspiId, @PoortId, @UpdateDatum, @Manueel); SELECT LAST_INSERT_ID();";
            // LAST_INSERT_ID returns the generated vat_id, used just below to reload the row.
            int rowId = _dbConnection.Query<int>(sql, vatParam).Single();
            
            sql = "SELECT *, vat_id Id, aanmaak_datum AanmaakDatum, raspi_id RaspiId, poort_id PoortId, update_datum UpdateDatum FROM Vat WHERE vat_id = @Id";
            // SingleOrDefault gives null if the row cannot be read back, and Ok then returns that
            // null.
            Vat createdVat = _dbConnection.Query<Vat>(sql, new { Id = rowId }).SingleOrDefault();
            return Ok(createdVat);
        }

         [HttpDelete("delete/{id}")]
        public async Task<ActionResult<IEnumerable<string>>> DeleteVat(int id)
        {
            string sql = @"DELETE FROM `Vat` WHERE `vat_id` = @Id";
            // A missing id is not detected; the call returns 200 either way.
            _dbConnection.Execute(sql, new
            {
                Id = id,

            });
            
            return Ok();
        }
    }
}
