namespace Services.Components.GraphicsCards
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Lists the machine's enabled graphics cards.
    /// </summary>
    public interface IGraphicsCardService
    {
        /// <summary>
        /// Gets the enabled graphics cards that have memory, an adapter id and a name; queried once
        /// per process, later calls get the same task.
        /// </summary>
        Task<IEnumerable<GraphicsCard>> GetGraphicsCardsAsync();
    }
}
