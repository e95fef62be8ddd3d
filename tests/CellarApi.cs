/*
 * Test fixture that hosts the real API in memory and gives the tests helpers. It offers a client
 * signed in with Basic credentials, raw SQL through the API's own scoped connection, and builders
 * for vats, sensors and notifications. Parallel test runs are turned off for the assembly, so test
 * classes do not write to the shared database at the same time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using CyveVia.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveVia.Tests
{
    // The real Program on the test database that run.sh loads and names in ConnectionStrings__CyveVia.
    public class CellarApi : WebApplicationFactory<Program>
    {
        public const string Admin = "admin@cyvevia.example";

        /// <summary>
        /// Defaults to the administrator account. The header value is Base64 of "email:password",
        /// the form that BasicAuthenticationHandler decodes.
        /// </summary>
        public HttpClient SignedIn(string email = Admin, string password = "admin")
        {
            var client = CreateClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(email + ":" + password)));
            return client;
        }

        // SQL on the API's own connection: the rows the vats' devices write, and checks of what the API wrote.
        public List<T> Query<T>(string sql, object param = null)
        {
            // A new scope yields a new connection, which is disposed with the scope once the list
            // is built.
            using var scope = Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<IDbConnection>().Query<T>(sql, param).ToList();
        }

        public async Task<Vat> NewVat(HttpClient client, int raspiId = 0)
        {
            // The GUID label keeps vats apart across runs, and PoortId 2 makes the joined port
            // number 2.
            var response = await client.PostAsJsonAsync("api/Vat/create", new Vat {Label = "Vat " + Guid.NewGuid(), RaspiId = raspiId, PoortId = 2});
            return await response.Content.ReadFromJsonAsync<Vat>();
        }

        public int NewSensor(int vatId, bool beschikbaar = true)
        {
            // Inserts directly with sensor type 1 and pin 4. LAST_INSERT_ID in the same batch
            // returns the new sensor's id.
            return Query<int>("INSERT INTO Sensor (vat_id, sensor_type_id, aansluitpin, beschikbaar) VALUES (@vatId, 1, 4, @beschikbaar); SELECT LAST_INSERT_ID()", new {vatId, beschikbaar}).Single();
        }

        // A melding for the administrator, as a vat's device writes it with its alarm.
        public async Task<(int MeldingId, int AlarmId, Vat Vat)> NewMelding(HttpClient client, string boodschap)
        {
            var vat = await NewVat(client);
            // The alarm is written with value 25, GroterDan and Standaard set and active;
            // StandaardAlarms_AreTheOnesTheDevicesWrote looks for exactly that alarm.
            var alarmId = Query<int>("INSERT INTO Alarm (sensor_id, activatiewaarde, groter_dan, standaard, actief) VALUES (@sensorId, 25, 1, 1, 1); SELECT LAST_INSERT_ID()", new {sensorId = NewSensor(vat.Id)}).Single();
            // The melding goes to user 1, the administrator, so its joined email is Admin.
            var meldingId = Query<int>("INSERT INTO Melding (gebruiker_id, alarm_id, boodschap) VALUES (1, @alarmId, @boodschap); SELECT LAST_INSERT_ID()", new {alarmId, boodschap}).Single();
            return (meldingId, alarmId, vat);
        }

        /// <summary>
        /// Reads the body as text, for endpoints that answer with a plain message.
        /// </summary>
        public static Task<string> Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync();
        }
    }
}
