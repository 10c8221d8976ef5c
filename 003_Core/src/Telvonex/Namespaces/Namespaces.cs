// Namespaces that files import and take nothing from.
namespace Core.Components.Settings.Attributes
{
}

namespace Telvonex.Core.Components.Settings
{
}
