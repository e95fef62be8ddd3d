/*
 * Reads and updates the rows of the Web_instelling settings table and sends a test email and a
 * test SMS to the logged-in user before saving. The update compares the submitted list with the
 * stored rows by list position. Position 0 is used as the SendGrid API key. Positions 3, 1 and 4
 * are used as the Twilio account SID, auth token and sender number. A failing test send returns
 * BadRequest before any row is written, so the table only changes once every triggered test
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using System.Linq;
using CyveVia.Models;
using System.Security.Claims;
using SendGrid;
using SendGrid.Helpers.Mail;
using Twilio;
using Twilio.Types;
using Twilio.Rest.Api.V2010.Account;

namespace CyveVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class WebInstellingController : ControllerBase
    {
        /// <summary>
        /// Injected connection shared by both actions; Dapper opens and closes it per query when it
        /// is closed.
        /// </summary>
        private readonly IDbConnection _dbConnection;

        public WebInstellingController(IDbConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        [HttpGet]
        public async Task<ActionResult<IEnumerable<WebInstelling>>> GetWebInstelling()
        {
            // Aliasing web_instelling_id to Id lets Dapper fill WebInstelling.Id by name.
            var sql = @"SELECT web_instelling_id Id, naam, waarde FROM Web_instelling";

            return _dbConnection.Query<WebInstelling>(sql).ToList();
        }

        [Authorize]
        [HttpPut]
        public async Task<IActionResult> UpdateWebInstellingen(List<WebInstelling> webInstellingen)
        {
            string responseMessage = "";

            // The user id comes from the "GebruikerID" claim; int.Parse throws when the claim is
            // absent or not numeric.
            int gebruikerId = int.Parse(User.FindFirstValue("GebruikerID"));
            string  sql = @"SELECT *,gebruiker_id Id, aanmaak_datum AanmaakDatum FROM Gebruiker WHERE gebruiker_id = @GebruikerId";

            Gebruiker gebruiker = _dbConnection.Query<Gebruiker>(sql, new { GebruikerId = gebruikerId }).FirstOrDefault();

            // Stored rows are reread here so the submitted values can be compared with them
            // position by position.
            sql = @"SELECT web_instelling_id Id, naam, waarde FROM Web_instelling";
            List<WebInstelling> webInstellingenDB = _dbConnection.Query<WebInstelling>(sql).ToList();


            // Only positions 0, 1, 3 and 4 are compared, so a request that differs only at another
            // position is rejected as having no changes.
            if (webInstellingen[0].Waarde == webInstellingenDB[0].Waarde && webInstellingen[1].Waarde == webInstellingenDB[1].Waarde && webInstellingen[3].Waarde == webInstellingenDB[3].Waarde && webInstellingen[4].Waarde == webInstellingenDB[4].Waarde)
            {
                return BadRequest("Er zijn geen aanpassingen gebeurt.");
            }
            if (webInstellingen[0].Waarde != webInstellingenDB[0].Waarde)
            {
                // An empty key disables email: no test is sent, but the empty value is still saved
                // below.
                if (webInstellingen[0].Waarde != "")
                {
                    var client = new SendGridClient(webInstellingen[0].Waarde);
                    var from = new EmailAddress("melding@meldingdienst.example", "Meldingdienst");
                    var subject = "Succesvolle test melding!";
                    var to = new EmailAddress(gebruiker.Email, gebruiker.Voornaam + " " + gebruiker.Achternaam);
                    var plainTextContent = "Bravo het is je gelukt! Je zult vanaf nu emails ontvangen bij nieuwe meldingen.";
                    var htmlContent = "Bravo het is je gelukt! Er zullen emails verstuurt worden als alarmen afgaan.";


                    var msg = MailHelper.CreateSingleEmail(from, to, subject, plainTextContent, htmlContent);
                    var response = await client.SendEmailAsync(msg);

                    // Any non-empty response body is treated as a rejected key, and the method
                    // returns before anything is saved.
                    if(response.Body.ReadAsStringAsync().Result != "")
                        return BadRequest("SendGrid API Sleutel is incorrect!");

                    responseMessage += "Check je email (" + gebruiker.Email + ") of je de test email hebt ontvangen.";
                }
                else
                    responseMessage += "Email meldingen zijn uitgeschakeld!";
            }

            // A change to any one of the three Twilio values retests the SMS path with all three
            // current values.
            if (webInstellingen[1].Waarde != webInstellingenDB[1].Waarde || webInstellingen[3].Waarde != webInstellingenDB[3].Waarde || webInstellingen[4].Waarde != webInstellingenDB[4].Waarde)
            {
                // SMS counts as disabled only when all three values are empty; if any one is
                // filled in, a send is attempted.
                if (webInstellingen[3].Waarde != "" || webInstellingen[1].Waarde != "" || webInstellingen[4].Waarde != "")
                {
                    try
                    {
                        TwilioClient.Init(webInstellingen[3].Waarde, webInstellingen[1].Waarde);

                        PhoneNumber to = new PhoneNumber(gebruiker.Telefoonnummer);
                        PhoneNumber from = new PhoneNumber(webInstellingen[4].Waarde);
                        MessageResource.Create(
                            to,
                            from: from,
                            body: "Bravo het is je gelukt! Er zullen smsen verstuurt worden als alarmen afgaan."
                        );
                    }
                    catch
                    {
                        // Any exception from Init or Create ends here, so nothing is saved. An
                        // email test sent just before has already gone out.
                        return BadRequest("Twilio Sleutel of SID of telefoonnummer zijn incorrect!");
                    }

                    // The leading newline separates this text from any email message added
                    // earlier.
                    responseMessage += "\n Check je telefoon (" + gebruiker.Telefoonnummer + ") of je de test sms hebt ontvangen.";
                }
                else
                    responseMessage += "SMS meldingen zijn uitgeschakeld!";
            }
            // Every submitted row is written by Id, including unchanged ones, one statement per
            // row.
            sql = "UPDATE Web_instelling SET naam = @Naam, waarde = @Waarde WHERE web_instelling_id = @Id;";

            foreach (WebInstelling webInstelling in webInstellingen)
            {
                _dbConnection.Execute(sql, webInstelling);
            }

            return Ok(responseMessage);

        }
    }
}
