/*
 * Checks a role name against the fixed list of three roles, case-sensitively; null is not found.
 */
using System.Linq;

namespace CyveVia.Models
{
    public static class Rol
    {
        public static bool Exist(string rol)
        {
            return new[] {"gast", "personeel", "administrator"}.Contains(rol);
        }
    }
}
