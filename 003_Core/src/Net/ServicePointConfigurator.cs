/*
 * Sets global ServicePointManager defaults: at most 100 connections per endpoint, and no Expect:
 * 100-continue handshake before request bodies.
 */
namespace Core.Net
{
    using System.Net;

    public class ServicePointConfigurator : IServicePointConfigurator
    {
        public void ConfigureServicePoint()
        {
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.Expect100Continue = false;
        }
    }
}
