// Namespaces that files of InternetAccess and TelvonexWebHostAddresses import and take nothing from.
namespace Telvonex.Core.Async
{
}

namespace Core.Extensions
{
}
