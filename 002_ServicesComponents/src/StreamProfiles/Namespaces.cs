// Namespaces that files import and take nothing from.
namespace Telvonex.Vapix.Settings
{
}

namespace Telvonex.Vapix.Common
{
}
