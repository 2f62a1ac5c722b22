// Imported by BaseBindView; nothing from it is used.
namespace Beatbox.InputModule
{
}
