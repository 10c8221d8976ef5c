// Namespaces that files import and take nothing from.
namespace Core.Components.Api.Models
{
}
