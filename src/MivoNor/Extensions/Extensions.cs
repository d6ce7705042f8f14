// Imported by a few scripts, which use nothing from it.
namespace MivoNor.Extensions
{
}
