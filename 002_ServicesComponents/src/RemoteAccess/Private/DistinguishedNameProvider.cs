/*
 * Supplies a fixed distinguished name: the same constant string on every call.
 */
namespace Services.Components.RemoteAccess.Private
{
    using Telvonex.Web.Cryptography;

    internal class DistinguishedNameProvider : IDistinguishedNameProvider
    {
        public string GetDistinguishedName()
        {
            return "CN=Telvonex";
        }
    }
}
