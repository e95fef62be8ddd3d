/*
 * Tests user management, sign-in and logbook creation through the API. _admin carries the
 * administrator's Basic credentials. A fresh CreateClient carries none, which the tests use to see
 * which endpoints answer 401. New users get GUID emails, so runs on the shared database do not
 * collide.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;
using CyveVia.Models;

namespace CyveVia.Tests
{
    // Users, sign-in and the logbook.
    public class UserTests : IClassFixture<CellarApi>
    {
        private readonly CellarApi _api;
        private readonly HttpClient _admin;

        public UserTests(CellarApi api)
        {
            _api = api;
            _admin = api.SignedIn();
        }

        /// <summary>
        /// Builds an anonymous JSON body with a unique email unless one is given. Passing null for
        /// a field sends incomplete data.
        /// </summary>
        private static object NewUser(string email = null, string rol = "personeel", string telefoonnummer = "+32470000001") =>
            new {email = email ?? Guid.NewGuid() + "@cyvevia.example", voornaam = "Jan", achternaam = "Peeters", wachtwoord = "geheim", telefoonnummer, rol};

        private async Task<Gebruiker> Register()
        {
            // Registers through the API and reads back the user, including the id and the Actief
            // flag the API sets.
            return await (await _admin.PostAsJsonAsync("api/Gebruiker/create", NewUser())).Content.ReadFromJsonAsync<Gebruiker>();
        }

        /// <summary>
        /// Sign-in sends email and password in the body with no Authorization header, so it works
        /// anonymously.
        /// </summary>
        private Task<HttpResponseMessage> SignIn(string email, string wachtwoord) =>
            _api.CreateClient().PostAsJsonAsync("api/Gebruiker/authenticate", new {email, wachtwoord});

        [Fact]
        public async Task SignIn_AnswersTheUserForTheRightPasswordOnly()
        {
            var signedIn = await SignIn(CellarApi.Admin, "admin");
            Assert.Equal("administrator", (await signedIn.Content.ReadFromJsonAsync<Gebruiker>()).Rol);
            var refused = await SignIn(CellarApi.Admin, "wrong");
            // A wrong password gives 400 with the same message the Basic handler uses for failed
            // credentials.
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            Assert.Contains("Email of wachtwoord is incorrect.", await CellarApi.Text(refused));
        }

        [Fact]
        public async Task Register_NeedsASignedInUser()
        {
            var anonymous = await _api.CreateClient().PostAsJsonAsync("api/Gebruiker/create", NewUser());
            // No header and a wrong password both end in 401: NoResult and Fail both leave the
            // request unauthenticated.
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
            var wrongPassword = await _api.SignedIn(CellarApi.Admin, "wrong").PostAsJsonAsync("api/Gebruiker/create", NewUser());
            Assert.Equal(HttpStatusCode.Unauthorized, wrongPassword.StatusCode);

            var gebruiker = await Register();
            // Register sets Actief, so the new user can sign in right away with the password from
            // NewUser.
            Assert.True(gebruiker.Id > 0 && gebruiker.Actief);
            Assert.Equal(HttpStatusCode.OK, (await SignIn(gebruiker.Email, "geheim")).StatusCode);
        }

        [Fact]
        public async Task Register_RefusesIncompleteDataAnExistingEmailAndAnUnknownRole()
        {
            // A missing phone number counts as incomplete data.
            Assert.Contains("Gegevens onvolledig", await CellarApi.Text(await _admin.PostAsJsonAsync("api/Gebruiker/create", NewUser(telefoonnummer: null))));
            Assert.Contains("Email adres bestaat al", await CellarApi.Text(await _admin.PostAsJsonAsync("api/Gebruiker/create", NewUser(CellarApi.Admin))));
            // The role is checked against the list in Rol.Exist.
            Assert.Contains("Rol bestaat niet", await CellarApi.Text(await _admin.PostAsJsonAsync("api/Gebruiker/create", NewUser(rol: "baas"))));
        }

        [Fact]
        public async Task Edit_KeepsTheOwnEmailAndChangesThePassword()
        {
            var gebruiker = await Register();
            gebruiker.Voornaam = "Piet";
            (await _admin.PutAsJsonAsync("api/Gebruiker", gebruiker)).EnsureSuccessStatusCode();
            Assert.Equal("Piet", (await _admin.GetFromJsonAsync<Gebruiker>("api/Gebruiker/" + gebruiker.Id)).Voornaam);

            // An anonymous object is used because Gebruiker never writes Wachtwoord to JSON, so
            // the new password would not reach the API otherwise.
            var withPassword = new {gebruiker.Id, gebruiker.Email, gebruiker.Voornaam, gebruiker.Achternaam, gebruiker.Rol, gebruiker.Telefoonnummer, wachtwoord = "nieuw"};
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().PutAsJsonAsync("api/Gebruiker", withPassword)).StatusCode);
            (await _admin.PutAsJsonAsync("api/Gebruiker", withPassword)).EnsureSuccessStatusCode();
            Assert.Equal(HttpStatusCode.OK, (await SignIn(gebruiker.Email, "nieuw")).StatusCode);

            gebruiker.Email = CellarApi.Admin;
            // Taking another user's email is refused, while keeping one's own email was accepted
            // above.
            Assert.Contains("Email adres bestaat al", await CellarApi.Text(await _admin.PutAsJsonAsync("api/Gebruiker", gebruiker)));
        }

        [Fact]
        public async Task Archive_RefusesSignInUntilReactivated()
        {
            var gebruiker = await Register();
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().PutAsJsonAsync("api/Gebruiker/archiveer", gebruiker)).StatusCode);
            // Archiving a user whose Actief is true makes the user inactive, as the sign-in
            // message shows.
            await _admin.PutAsJsonAsync("api/Gebruiker/archiveer", gebruiker);
            Assert.Contains("Gebruiker is op inactive gezet.", await CellarApi.Text(await SignIn(gebruiker.Email, "geheim")));
            var archived = await _api.SignedIn(gebruiker.Email, "geheim").PostAsJsonAsync("api/Gebruiker/create", NewUser());
            // The Basic handler refuses the inactive user even with the right password.
            Assert.Equal(HttpStatusCode.Unauthorized, archived.StatusCode);

            gebruiker.Actief = false;
            // Sending Actief false to the same endpoint makes the user active again.
            await _admin.PutAsJsonAsync("api/Gebruiker/archiveer", gebruiker);
            Assert.Equal(HttpStatusCode.OK, (await SignIn(gebruiker.Email, "geheim")).StatusCode);
        }

        [Fact]
        public async Task Delete_RemovesTheUser()
        {
            var gebruiker = await Register();
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().DeleteAsync("api/Gebruiker/delete/" + gebruiker.Id)).StatusCode);
            await _admin.DeleteAsync("api/Gebruiker/delete/" + gebruiker.Id);
            // Looking up a deleted user answers 204 No Content.
            Assert.Equal(HttpStatusCode.NoContent, (await _admin.GetAsync("api/Gebruiker/" + gebruiker.Id)).StatusCode);
        }

        /// <summary>
        /// Creating a logbook entry takes the vat (Beschikbaar false) and copies Manueel onto it.
        /// It sets the sensor's availability to the opposite of Manueel. The sensor starts equal to
        /// Manueel, so both cases show a change: true becomes false and false becomes true.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Logboek_TakesTheVatAndItsSensorsFollowManueel(bool manueel)
        {
            var vat = await _api.NewVat(_admin);
            _api.NewSensor(vat.Id, beschikbaar: manueel);
            var entry = new Logboek {GebruikerId = 1, VatId = vat.Id, Opmerking = "persen", Manueel = manueel};
            (await _admin.PostAsJsonAsync("api/Logboek/create", entry)).EnsureSuccessStatusCode();

            var state = _api.Query<(bool, bool, bool)>("SELECT v.beschikbaar, v.manueel, s.beschikbaar FROM Vat v JOIN Sensor s ON s.vat_id = v.vat_id WHERE v.vat_id = @Id", vat);
            Assert.Equal(new[] {(false, manueel, !manueel)}, state);
        }

        [Fact]
        public async Task Logboek_RefusesIncompleteDataATakenVatAndNoSignIn()
        {
            var vat = await _api.NewVat(_admin);
            var entry = new Logboek {GebruikerId = 1, VatId = vat.Id};
            // Without Opmerking the entry counts as incomplete.
            Assert.Contains("Gegevens onvolledig", await CellarApi.Text(await _admin.PostAsJsonAsync("api/Logboek/create", entry)));
            entry.Opmerking = "persen";
            Assert.Equal(HttpStatusCode.Unauthorized, (await _api.CreateClient().PostAsJsonAsync("api/Logboek/create", entry)).StatusCode);
            (await _admin.PostAsJsonAsync("api/Logboek/create", entry)).EnsureSuccessStatusCode();
            // A second entry on the same vat is refused, because the first one took the vat.
            Assert.Contains("Vat is al in gebruik", await CellarApi.Text(await _admin.PostAsJsonAsync("api/Logboek/create", entry)));
        }
    }
}
