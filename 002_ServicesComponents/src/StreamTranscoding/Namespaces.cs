// Namespaces that files import and take nothing from.
namespace Telvonex.Core.Exceptions
{
}
