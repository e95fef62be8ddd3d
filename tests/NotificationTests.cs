/*
 * Tests mail and SMS sending for notifications, and the saving of the web settings that hold the
 * service keys. The API talks to a stub that appends one JSON line per message to the file named
 * by STUB_OUTBOX. Tests count the lines before a call and look only at lines added after it. Each
 * test first writes the settings it needs into the database, because earlier tests may have
 * changed them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;
using CyveVia.Models;

namespace CyveVia.Tests
{
    // Mail and SMS, through the stub that run.sh starts with these values.
    public class NotificationTests : IClassFixture<CellarApi>
    {
        /// <summary>
        /// The values the stub accepts; the tests below show other values being refused.
        /// </summary>
        private const string Key = "SG.stub-key", Token = "stub-token", Sid = "ACstub", Number = "+32400000001";
        private readonly CellarApi _api;
        private readonly HttpClient _admin;

        public NotificationTests(CellarApi api)
        {
            _api = api;
            _admin = api.SignedIn();
        }

        private void SetWebInstellingen(string key, string token, string sid, string number)
        {
            // ELT returns its argument at position web_instelling_id. So row 1 gets the key, row 2
            // the token, row 3 keeps its own value, row 4 gets the SID and row 5 the number.
            _api.Query<int>("UPDATE Web_instelling SET waarde = ELT(web_instelling_id, @key, @token, waarde, @sid, @number)", new {key, token, sid, number});
        }

        private static List<JsonElement> Outbox()
        {
            var path = Environment.GetEnvironmentVariable("STUB_OUTBOX");
            // A missing outbox file counts as no messages sent.
            return File.Exists(path) ? File.ReadLines(path).Select(line => JsonDocument.Parse(line).RootElement).ToList() : new List<JsonElement>();
        }

        private static string Field(JsonElement message, string name) => message.GetProperty(name).ToString();

        [Fact]
        public async Task NieuweMelding_IsMailedAndTextedWhenBothServicesAreSet()
        {
            SetWebInstellingen(Key, Token, Sid, Number);
            var (_, alarmId, vat) = await _api.NewMelding(_admin, "Temperatuur te hoog");
            var before = Outbox().Count;
            // The endpoint answers with an empty body; the sending shows only in the outbox.
            Assert.Equal("", await _admin.GetStringAsync("api/Melding/nieuweMelding/" + alarmId));

            var sent = Outbox().Skip(before).ToList();
            // The mail comes first and the SMS second. The mail goes to the administrator, and
            // both texts carry the vat label and the message.
            Assert.Equal(new[] {"sendgrid", "twilio"}, sent.Select(m => Field(m, "service")));
            Assert.Contains(CellarApi.Admin, Field(sent[0], "to"));
            Assert.All(sent, m => Assert.Contains(vat.Label, Field(m, "text")));
            Assert.All(sent, m => Assert.Contains("Temperatuur te hoog", Field(m, "text")));
        }

        [Fact]
        public async Task NieuweMelding_SendsNothingWhenTheSettingsAreEmpty()
        {
            SetWebInstellingen("", "", "", "");
            var (_, alarmId, _) = await _api.NewMelding(_admin, "Te koud");
            var before = Outbox().Count;
            Assert.Equal("", await _admin.GetStringAsync("api/Melding/nieuweMelding/" + alarmId));
            // With empty settings nothing is sent and the outbox line count stays the same.
            Assert.Equal(before, Outbox().Count);
        }

        [Fact]
        public async Task WebInstellingen_AreTestedBeforeTheyAreSaved()
        {
            SetWebInstellingen("", "", "", "");
            var instellingen = await _admin.GetFromJsonAsync<List<WebInstelling>>("api/WebInstelling");
            // Saving without credentials is refused with 401 before any service is tested.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().PutAsJsonAsync("api/WebInstelling", instellingen)).StatusCode);
            async Task<string> Save() => await CellarApi.Text(await _admin.PutAsJsonAsync("api/WebInstelling", instellingen));
            // Saving unchanged settings is reported as no changes.
            Assert.Equal("Er zijn geen aanpassingen gebeurt.", await Save());

            instellingen[0].Waarde = "SG.wrong";
            // A changed mail key is tested before it is saved. A wrong key is rejected; the right
            // one sends a test mail to the signed-in user.
            Assert.Equal("SendGrid API Sleutel is incorrect!", await Save());
            instellingen[0].Waarde = Key;
            Assert.Contains("Check je email (" + CellarApi.Admin + ")", await Save());
            Assert.Equal("Succesvolle test melding!", Field(Outbox().Last(), "subject"));

            (instellingen[1].Waarde, instellingen[3].Waarde, instellingen[4].Waarde) = ("wrong", Sid, Number);
            // Token, SID and number are tested together, so one wrong value rejects all three.
            Assert.Equal("Twilio Sleutel of SID of telefoonnummer zijn incorrect!", await Save());
            instellingen[1].Waarde = Token;
            // Once the token is right, a test SMS goes out from the configured number.
            Assert.Contains("Check je telefoon (+32400000000)", await Save());
            var sms = Outbox().Last();
            Assert.Equal(("+32400000000", Number), (Field(sms, "to"), Field(sms, "from")));

            var saved = await _admin.GetFromJsonAsync<List<WebInstelling>>("api/WebInstelling");
            // Only the four service values are compared; the third setting is outside this test.
            Assert.Equal(new[] {Key, Token, Sid, Number}, new[] {0, 1, 3, 4}.Select(i => saved[i].Waarde));
        }
    }
}
