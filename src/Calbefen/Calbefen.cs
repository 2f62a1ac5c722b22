// Imported by Weapon and AerodynamicProjectile; nothing from it is used.
namespace Calbefen
{
}
