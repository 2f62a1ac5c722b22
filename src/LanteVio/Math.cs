// LanteVio.Math is imported by PhysicActor; the vector helpers it used are global (Vector2Ext).
namespace LanteVio.Math
{
}
