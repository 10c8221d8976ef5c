/*
 * Contract for a single call that applies HTTP service point settings.
 */
namespace Core.Net
{
    public interface IServicePointConfigurator
    {
        void ConfigureServicePoint();
    }
}
