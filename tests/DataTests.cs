/*
 * Tests the cellar's data endpoints with a client that has no credentials. Each test creates rows
 * through the API or straight in the database through CellarApi.Query. It then reads them back
 * through the list endpoints and checks the joined fields. Names and labels are fresh GUIDs, so
 * rows left by earlier runs or other tests do not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;
using CyveVia.Models;

namespace CyveVia.Tests
{
    // The cellar's data.
    public class DataTests : IClassFixture<CellarApi>
    {
        private readonly CellarApi _api;
        private readonly HttpClient _client;

        public DataTests(CellarApi api)
        {
            _api = api;
            // This client sends no Authorization header, so every call here shows an endpoint that
            // answers without signing in.
            _client = api.CreateClient();
        }

        /// <summary>
        /// Reads a JSON array into a list; GetFromJsonAsync throws if the status is not a success.
        /// </summary>
        private Task<List<T>> Get<T>(string url) => _client.GetFromJsonAsync<List<T>>(url);

        /// <summary>
        /// One theory covers four lookup tables. Each case posts one field and expects the body
        /// "1". It then finds the new row by its unique name, deletes it and checks that it is
        /// gone. JsonElement is used because every controller returns a different type.
        /// </summary>
        [Theory]
        [InlineData("Druivensoort", "naam")]
        [InlineData("Wijnsoort", "naam")]
        [InlineData("PersProgramma", "omschrijving")]
        [InlineData("Micro", "naam")]
        public async Task CreatesListsAndDeletes(string controller, string field)
        {
            var name = Guid.NewGuid().ToString();
            var created = await _client.PostAsJsonAsync($"api/{controller}/create", new Dictionary<string, string> {[field] = name});
            Assert.Equal("1", await CellarApi.Text(created));
            // Single fails on zero or several matches; the GUID name leaves exactly one.
            var id = (await Get<JsonElement>("api/" + controller)).Single(e => e.GetProperty(field).GetString() == name).GetProperty("id").GetInt32();
            await _client.DeleteAsync($"api/{controller}/delete/{id}");
            Assert.DoesNotContain(await Get<JsonElement>("api/" + controller), e => e.GetProperty("id").GetInt32() == id);
        }

        [Fact]
        public async Task ListsThePorts()
        {
            // Expects exactly the four ports, in the order 1 to 4.
            Assert.Equal(new[] {1, 2, 3, 4}, (await Get<RaspiPoort>("api/RaspiPoort")).Select(p => p.Poort));
        }

        [Fact]
        public async Task ListsTheSensorTypes()
        {
            // Relies on a temperature sensor type in the database with unit °C and a 60-second
            // interval.
            Assert.Contains(await Get<SensorType>("api/Sensortype"), t => t.Naam == "Temperatuur" && t.Eenheid == "°C" && t.TijdsIntervalSec == 60);
        }

        [Fact]
        public async Task Vat_IsCreatedListedWithMicroAndPortAndDeleted()
        {
            // The device row is inserted directly so that the vat can refer to it. The joined
            // listing then returns its name "pi" and port 2 from NewVat.
            var raspiId = _api.Query<int>("INSERT INTO Raspi (naam, ip) VALUES ('pi', '127.0.0.1'); SELECT LAST_INSERT_ID()").Single();
            var vat = await _api.NewVat(_client, raspiId);
            // A new vat comes back with its id and with Beschikbaar already true.
            Assert.True(vat.Id > 0 && vat.Beschikbaar && vat.RaspiId == raspiId);
            Assert.Contains(await Get<Vat>("api/Vat"), v => v.Id == vat.Id && v.Label == vat.Label);
            // A new vat also appears in the list of available vats.
            Assert.Contains(await Get<Vat>("api/Vat/getVatenWhereBeschikbaar"), v => v.Id == vat.Id);
            var joined = (await Get<Vat>("api/Vat/GetAllVatenWithMicroAndPoort")).Single(v => v.Id == vat.Id);
            Assert.Equal(("pi", 2), (joined.Microcontroller.Naam, joined.RaspiPoort.Poort));
            await _client.DeleteAsync("api/Vat/delete/" + vat.Id);
            Assert.DoesNotContain(await Get<Vat>("api/Vat"), v => v.Id == vat.Id);
        }

        [Fact]
        public async Task Sensor_IsCreatedListedWithVatAndTypeAndDeleted()
        {
            var vat = await _api.NewVat(_client);
            // Sensor type 2 is the one whose name "Druk" and unit "bar" the asserts below expect.
            await _client.PostAsJsonAsync("api/Sensor/create", new Sensor {VatId = vat.Id, SensorTypeId = 2, Aansluitpin = 7, Beschikbaar = true});
            var sensor = (await Get<Sensor>("api/Sensor/byVatId/" + vat.Id)).Single();
            Assert.Equal(("Druk", 7, true), (sensor.SensorType.Naam, sensor.Aansluitpin, sensor.Beschikbaar));
            var listed = (await Get<Sensor>("api/Sensor")).Single(s => s.Id == sensor.Id);
            Assert.Equal((vat.Label, "bar"), (listed.Vat.Label, listed.SensorType.Eenheid));
            await _client.DeleteAsync("api/Sensor/delete/" + sensor.Id);
            // After the delete the list for this vat is empty, since the vat had only this sensor.
            Assert.Empty(await Get<Sensor>("api/Sensor/byVatId/" + vat.Id));
        }

        [Fact]
        public async Task SensorStatus_ChangesOnlyWhileTheVatIsAvailable()
        {
            var vat = await _api.NewVat(_client);
            // The update marks the sensor unavailable. It succeeds the first time because the new
            // vat is still available.
            var update = new[] {new Sensor {Id = _api.NewSensor(vat.Id), VatId = vat.Id, Beschikbaar = false}};
            (await _client.PostAsJsonAsync("api/Sensor/multipleStatusUpdate", update)).EnsureSuccessStatusCode();
            Assert.False((await Get<Sensor>("api/Sensor/byVatId/" + vat.Id)).Single().Beschikbaar);

            // Taking the vat directly in the database makes the same update fail with the in-use
            // message.
            _api.Query<int>("UPDATE Vat SET beschikbaar = 0 WHERE vat_id = @Id", vat);
            Assert.Contains("Vat is al in gebruik", await CellarApi.Text(await _client.PostAsJsonAsync("api/Sensor/multipleStatusUpdate", update)));
        }

        [Fact]
        public async Task Alarm_IsUpdatedPerDirectionAndTheOtherTurnsInactive()
        {
            var sensorId = _api.NewSensor((await _api.NewVat(_client)).Id);
            // Three alarms on one sensor: two with GroterDan true, then one with GroterDan false.
            foreach (var (waarde, groterDan) in new[] {(25.0, true), (30.0, true), (5.0, false)})
                (await _client.PostAsJsonAsync("api/Alarm/create", new Alarm {SensorId = sensorId, Activatiewaarde = waarde, GroterDan = groterDan})).EnsureSuccessStatusCode();

            var alarms = _api.Query<(double, bool, bool)>("SELECT activatiewaarde, groter_dan, actief FROM Alarm WHERE sensor_id = @sensorId ORDER BY alarm_id", new {sensorId});
            // Only two rows remain. The second greater-than create changed the first row from 25
            // to 30 instead of adding a row. The later less-than alarm is active, and the
            // greater-than one is now inactive.
            Assert.Equal(new[] {(30.0, true, false), (5.0, false, true)}, alarms);
        }

        [Fact]
        public async Task StandaardAlarms_AreTheOnesTheDevicesWrote()
        {
            // NewMelding writes an alarm with Standaard set. The alarm created through the API on
            // another sensor must not be in the standaard list.
            var (_, alarmId, _) = await _api.NewMelding(_client, "standaard");
            var sensorId = _api.NewSensor((await _api.NewVat(_client)).Id);
            await _client.PostAsJsonAsync("api/Alarm/create", new Alarm {SensorId = sensorId, Activatiewaarde = 10});
            var standaard = await Get<Alarm>("api/Alarm/getStandaard");
            Assert.Contains(standaard, a => a.Id == alarmId && a.Activatiewaarde == 25 && a.GroterDan);
            Assert.DoesNotContain(standaard, a => a.SensorId == sensorId);
        }

        [Fact]
        public async Task Logboek_IsListedWithVatUserPressProgrammeAndGrape()
        {
            var vat = await _api.NewVat(_client);
            // The logbook's related rows are inserted directly. The column names here
            // (druiven_soort_id, opmerkingen) differ from the model's property names.
            var persId = _api.Query<int>("INSERT INTO Pers_programma (omschrijving) VALUES ('zacht'); SELECT LAST_INSERT_ID()").Single();
            var druifId = _api.Query<int>("INSERT INTO Druivensoort (naam) VALUES ('Merlot'); SELECT LAST_INSERT_ID()").Single();
            var id = _api.Query<int>("INSERT INTO Logboek (gebruiker_id, pers_programma_id, druiven_soort_id, vat_id, opmerkingen) VALUES (1, @persId, @druifId, @vatId, 'test'); SELECT LAST_INSERT_ID()",
                new {persId, druifId, vatId = vat.Id}).Single();

            var entry = (await Get<Logboek>("api/Logboek")).Single(l => l.Id == id);
            // User 1 is the administrator, so the joined user's email is Admin.
            Assert.Equal((vat.Id, vat.Label, CellarApi.Admin, "zacht", "Merlot"), (entry.VatId, entry.Vat.Label, entry.Gebruiker.Email, entry.PersProgramma.Omschrijving, entry.Druivensoort.Naam));
        }

        [Fact]
        public async Task Melding_IsListedAndConfirmedOnce()
        {
            var (meldingId, _, vat) = await _api.NewMelding(_client, "Te warm");
            var melding = (await Get<Melding>("api/Melding")).Single(m => m.Id == meldingId);
            // The vat label is reached two joins deep, through the alarm's sensor.
            Assert.Equal(("Te warm", vat.Label, CellarApi.Admin), (melding.Boodschap, melding.Alarm.Sensor.Vat.Label, melding.Gebruiker.Email));
            // The first confirm succeeds and the second reports the melding was already confirmed,
            // so a melding is confirmed once.
            Assert.Equal("Melding bevestigd", await CellarApi.Text(await _client.PutAsync("api/Melding/bevestigMelding/" + meldingId, null)));
            Assert.Equal("Melding was al bevestigd", await CellarApi.Text(await _client.PutAsync("api/Melding/bevestigMelding/" + meldingId, null)));
        }

        [Fact]
        public async Task Toezichthouder_IsPlannedListedMovedAndDeleted()
        {
            var today = DateTime.Today;
            // Start and end are both today; create answers with the new id as JSON.
            var created = await _client.PostAsJsonAsync("api/Toezichthouder/create", new Toezichthouder {GebruikerId = 1, StartDatum = today, EindDatum = today});
            var id = await created.Content.ReadFromJsonAsync<int>();
            Assert.Contains(await Get<Toezichthouder>("api/Toezichthouder"), t => t.Id == id && t.Gebruiker.Email == CellarApi.Admin);
            // In this list the end date comes back one day after the date sent: today becomes
            // tomorrow.
            Assert.Contains(await Get<Toezichthouder>("api/Toezichthouder/GetAllBetweenNowDate"), t => t.Id == id && t.EindDatum == today.AddDays(1));

            await _client.PutAsJsonAsync("api/Toezichthouder/update", new Toezichthouder {Id = id, GebruikerId = 1, StartDatum = today.AddDays(5), EindDatum = today.AddDays(6)});
            // Moved five to six days ahead, the slot leaves the current list but stays in the full
            // list until it is deleted.
            Assert.DoesNotContain(await Get<Toezichthouder>("api/Toezichthouder/GetAllBetweenNowDate"), t => t.Id == id);
            await _client.DeleteAsync("api/Toezichthouder/delete/" + id);
            Assert.DoesNotContain(await Get<Toezichthouder>("api/Toezichthouder"), t => t.Id == id);
        }

        [Fact]
        public async Task Toezichthouder_IsRefusedForAnInactiveUser()
        {
            // An inactive user is inserted directly, so planning a slot for it must be refused.
            var gebruikerId = _api.Query<int>("INSERT INTO Gebruiker (email, actief) VALUES (@email, 0); SELECT LAST_INSERT_ID()", new {email = Guid.NewGuid() + "@cyvevia.example"}).Single();
            var refused = await _client.PostAsJsonAsync("api/Toezichthouder/create", new Toezichthouder {GebruikerId = gebruikerId, StartDatum = DateTime.Today, EindDatum = DateTime.Today});
            Assert.Contains("Gebruiker zijn account is niet actief", await CellarApi.Text(refused));
        }

        [Fact]
        public async Task ListsTheWebSettingsInTheOrderTheCodeReadsThem()
        {
            var instellingen = await Get<WebInstelling>("api/WebInstelling");
            // Five settings, and the third must hold the local web address, so the order of the
            // list matters.
            Assert.Equal(5, instellingen.Count);
            Assert.Equal("http://localhost:5000", instellingen[2].Waarde);
        }

        [Fact]
        public async Task ListsUsersAndRoles()
        {
            Assert.Contains(await Get<Gebruiker>("api/Gebruiker"), g => g.Id == 1 && g.Email == CellarApi.Admin);
            var admin = await _client.GetStringAsync("api/Gebruiker/1");
            Assert.Contains(CellarApi.Admin, admin);
            // The user JSON must not contain the salt, which Gebruiker excludes with JsonIgnore.
            Assert.DoesNotContain("salt", admin, StringComparison.OrdinalIgnoreCase);
            // Roles come back in the same order as the list in Rol.Exist.
            Assert.Equal(new[] {"gast", "personeel", "administrator"}, await Get<string>("api/Gebruiker/rollen"));
        }
    }
}
