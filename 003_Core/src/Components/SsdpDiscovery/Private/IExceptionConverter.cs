namespace Core.Components.SsdpDiscovery.Private
{
    using System.Threading.Tasks;

    /// <summary>
    ///     Maps the outcome of a receive task onto success, cancellation or <see cref="SsdpException" />.
    /// </summary>
    internal interface IExceptionConverter
    {
        /// <summary>Gives a task that ends as the receive task should be seen to end.</summary>
        Task ConvertUdpExceptionsAsync(Task input);
    }
}
