/*
 * Contract for checking a user's credentials and registering a new Gebruiker.
 */
using CyveVia.Models;

namespace CyveVia.Services
{
    public interface IAuthService
    {
        Gebruiker Authenticate(string email, string password);
        void Register(Gebruiker gebruiker);
    }
}
