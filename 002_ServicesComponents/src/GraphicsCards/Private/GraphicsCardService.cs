/*
 * Lists the machine's usable graphics adapters once per service instance and hands the same result
 * to every caller. The Lazy with ExecutionAndPublication runs ListGraphicsCardsAsync at most once,
 * even with concurrent first calls. Every caller then receives the same Task object, so a query
 * that faulted stays faulted for later calls too.
 */
namespace Services.Components.GraphicsCards.Private
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.Core.DependencyInjection;
   using Telvonex.Core.Logging;
   using Telvonex.Core.Threading;

   [SingleInstance]
   internal class GraphicsCardService : IGraphicsCardService
   {
      private readonly IVideoControllerSearcher videoControllerSearcher;
      private readonly Lazy<Task<IEnumerable<GraphicsCard>>> lazyGraphicsCards;

      public GraphicsCardService(IVideoControllerSearcher videoControllerSearcher)
      {
         this.videoControllerSearcher = videoControllerSearcher;
         this.lazyGraphicsCards = new Lazy<Task<IEnumerable<GraphicsCard>>>(
            this.ListGraphicsCardsAsync,
            LazyThreadSafetyMode.ExecutionAndPublication);
      }

      public Task<IEnumerable<GraphicsCard>> GetGraphicsCardsAsync()
      {
         return this.lazyGraphicsCards.Value;
      }

      private Task<IEnumerable<GraphicsCard>> ListGraphicsCardsAsync()
      {
         Log.Info("Listing graphics cards");

         return LongRunningTask.Run(() => this.ListGraphicsCards());
      }

      private IEnumerable<GraphicsCard> ListGraphicsCards()
      {
         // A controller is dropped if it has no AdapterRam value, if its id is 0 (missing or
         // unparseable PNP id), if it has no name, or if its status is not OK. Dropping null names
         // also keeps the GraphicsCard constructor check from throwing on them.
         var graphicsCards =
            this.videoControllerSearcher.ListControllers()
            .Where(videoController => videoController.AdapterRam != null)
            .Where(videoController => videoController.AdapterId != 0)
            .Where(videoController => videoController.Name != null)
            .Where(videoController => videoController.IsEnabled)
            .Select(videoController => new GraphicsCard(videoController.AdapterId, videoController.Name)).ToList();

         Log.Info("Graphics cards found: {0}", string.Join(",", graphicsCards.Select(item => item.ToString())));
         return graphicsCards;
      }
   }
}
