/*
 * Handles notifications ("meldingen") through HTTP endpoints built on Dapper queries. For a given
 * alarm, one endpoint loads the newest notification together with its user, alarm, sensor and vat.
 * It then sends that notification by email through SendGrid and by SMS through Twilio, depending
 * on which keys are filled in the Web_instelling table. Other endpoints list all notifications
 * oldest first and confirm a single notification. Confirming also clears the confirmation flag on
 * its alarm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using CyveVia.Models;
using SendGrid;
using SendGrid.Helpers.Mail;
using Twilio;
using Twilio.Rest.Api.V2010.Account;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class MeldingController: ControllerBase
    {
        private readonly IDbConnection _dbConnection;

        public MeldingController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet("nieuweMelding/{alarmId}")]
        public async Task<IActionResult> GetNieuweMelding(int alarmId)
        {
            //get melding
            string sql = "SELECT m.melding_id Id, m.gebruiker_id GebruikerId, m.boodschap Boodschap, m.alarm_id AlarmId, m.aanmaak_datum AanmaakDatum, m.bevestig Bevestig," +
                          " g.gebruiker_id Id, g.voornaam Voornaam, g.achternaam Achternaam, g.email Email, g.telefoonnummer Telefoonnummer, g.actief Actief, g.aanmaak_datum AanmaakDatum," +
                          " a.alarm_id Id, a.sensor_id SensorId, s.sensor_id Id, s.vat_id VatId, v.vat_id Id, v.label" +
                          " FROM Melding AS m" +
                          " LEFT JOIN Gebruiker AS g on g.gebruiker_id = m.gebruiker_id" +
                          " LEFT JOIN Alarm AS a on a.alarm_id = m.alarm_id" +
                          " LEFT JOIN Sensor AS s on a.sensor_id = s.sensor_id" +
                          " LEFT JOIN Vat AS v on s.vat_id = v.vat_id" +
                        " WHERE m.alarm_id = @AlarmId ORDER BY m.aanmaak_datum DESC";
            

            // With the DESC ordering, FirstOrDefault picks the most recent notification for this
            // alarm. The lambda builds the chain melding → alarm → sensor → vat, and the message
            // text below reads the vat label through that chain.
            Melding melding = _dbConnection.Query<Melding, Gebruiker, Alarm,Sensor, Vat, Melding>(sql, (melding, gebruiker, alarm, sensor, vat) => {
                melding.Gebruiker = gebruiker;
                sensor.Vat = vat;
                alarm.Sensor=sensor;
                melding.Alarm = alarm;
                return melding;
                }, param: new { AlarmId = alarmId }, splitOn: "Id, Id, Id, Id, Id").FirstOrDefault();
            if (melding == null) return NotFound();

            //get webinstellingen
            sql = "SELECT web_instelling_id Id, naam Naam, waarde Waarde FROM Web_instelling;";
            // Settings are read by position in the order the query returns them. Index 0 is the
            // SendGrid API key, 1 the Twilio token, 2 the base URL for the confirm link, 3 the
            // Twilio account id and 4 the sender number. At least five rows are assumed.
            List<WebInstelling> webInstellingen = _dbConnection.Query<WebInstelling>(sql).ToList();



            // An empty key skips email entirely. Sending email and sending SMS are decided
            // independently, so either, both or neither may happen.
            if(webInstellingen[0].Waarde != ""){
                //send mail via sendgrid
                var client = new SendGridClient(webInstellingen[0].Waarde);
                var from = new EmailAddress("melding@meldingen.example", "Meldingendienst");
                var subject = "Nieuwe melding!";
                var to = new EmailAddress(melding.Gebruiker.Email, melding.Gebruiker.Voornaam + " " + melding.Gebruiker.Achternaam);
                var plainTextContent = "Dag "+melding.Gebruiker.Voornaam+ "\n Er is een nieuw melding over "+ melding.Alarm.Sensor.Vat.Label+" \nBoodschap: "+melding.Boodschap+"\n Bevestig de melding indien hij opgelost is!";
                var htmlContent = "Dag " + melding.Gebruiker.Voornaam + "<br><br> Er is een nieuw melding over <strong>"
                    + melding.Alarm.Sensor.Vat.Label + " </strong><br> Boodschap: </br><strong>" + melding.Boodschap +
                    "</strong><br><br> Bevestig de melding indien hij opgelost is!<br><a href='" + webInstellingen[2].Waarde+"/bevestig-melding/"+melding.Id+"'>Bevestig hier</a>";

                var msg = MailHelper.CreateSingleEmail(from, to, subject, plainTextContent, htmlContent);
                var response = await client.SendEmailAsync(msg);
                // Any non-empty response body is treated as a failed key. The method then returns
                // 400 before the SMS step, so no SMS is sent in that case.
                var responseBody =  response.Body.ReadAsStringAsync().Result;

                //check if response has error
                if (responseBody != ""){
                    return BadRequest("SendGrid API Sleutel werkt niet!");
                }
            }

            if(webInstellingen[1].Waarde != ""){
                // TwilioClient.Init takes the account id (setting 3) and the token (setting 1) and
                // sets up the client used by MessageResource.Create below.
                TwilioClient.Init(webInstellingen[3].Waarde, webInstellingen[1].Waarde);

                // The SMS carries the same text as the plain email, with the confirm URL appended
                // directly after the last sentence.
                var boodschap = "Dag " + melding.Gebruiker.Voornaam + "\n Er is een nieuw melding over " + melding.Alarm.Sensor.Vat.Label + " \nBoodschap: " + melding.Boodschap + "\n Bevestig de melding indien hij opgelost is!" + webInstellingen[2].Waarde + "/bevestig-melding/" + melding.Id;
                var from = new Twilio.Types.PhoneNumber(webInstellingen[4].Waarde);

                MessageResource.Create(
                    new Twilio.Types.PhoneNumber(melding.Gebruiker.Telefoonnummer),
                    from: from,
                    body: boodschap
                    );
            }

            return Ok("");
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<Melding>>> GetAllMeldingen()
        {
            string sql = "SELECT m.melding_id Id, m.gebruiker_id GebruikerId, m.boodschap Boodschap, m.alarm_id AlarmId, m.aanmaak_datum AanmaakDatum, m.bevestig Bevestig," +
                          " g.gebruiker_id Id, g.voornaam Voornaam, g.achternaam Achternaam, g.email Email, g.actief Actief, g.aanmaak_datum AanmaakDatum," +
                          " a.alarm_id Id, a.sensor_id SensorId, s.sensor_id Id, s.vat_id VatId, v.vat_id Id, v.label" +
                          " FROM Melding AS m" +
                          " LEFT JOIN Gebruiker AS g on g.gebruiker_id = m.gebruiker_id" +
                          " LEFT JOIN Alarm AS a on a.alarm_id = m.alarm_id" +
                          " LEFT JOIN Sensor AS s on a.sensor_id = s.sensor_id" +
                          " LEFT JOIN Vat AS v on s.vat_id = v.vat_id" +
                          " ORDER BY m.aanmaak_datum ASC";

            // Same multi-map as the single-notification query but without the telephone column,
            // ordered oldest first.
            return _dbConnection.Query<Melding, Gebruiker, Alarm, Sensor, Vat, Melding>(sql, (melding, gebruiker, alarm, sensor, vat) => {
                melding.Gebruiker = gebruiker;
                sensor.Vat = vat;
                alarm.Sensor = sensor;
                melding.Alarm = alarm;
                return melding;
            }, splitOn: "Id, Id, Id, Id, Id").ToList();
        }

        [HttpPut("bevestigMelding/{id}")]
        public async Task<IActionResult> BevestigMelding(int id)
        {
            // Only the id, the alarm id and the flag are loaded, because the update below needs
            // just these values.
            string sql = "SELECT melding_id Id, alarm_id AlarmId,bevestig FROM Melding WHERE melding_id = @Id";
            var melding = _dbConnection.Query<Melding>(sql, new { Id = id }).FirstOrDefault();
            if (melding == null) return NotFound();

            // Confirming is one-way. An already confirmed notification is left unchanged and still
            // gets 200 with a different message.
            if(melding.Bevestig == false)
            {
                // Both statements run as one batch, with Id and AlarmId bound from the loaded
                // notification. The notification is marked confirmed and its alarm's flag is reset
                // to 0.
                sql = "UPDATE Melding SET bevestig = 1 WHERE melding_id = @Id; UPDATE Alarm SET bevestig = 0 WHERE alarm_id = @AlarmId";
                _dbConnection.Execute(sql, melding);

                return Ok("Melding bevestigd");
            }
            return Ok("Melding was al bevestigd");
        }

    }
}
