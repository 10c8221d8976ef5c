// Stand-in for the camera API's parameter client (Telvonex.Vapix.Param), over the simulated cameras.
namespace Telvonex.Vapix.Param
{
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    ///     Reads and writes a camera's parameters.
    /// </summary>
    public interface IParamClient
    {
        /// <summary>Reads the named parameters or groups.</summary>
        Task<NameValueCollection> GetParametersAsync(VapixDevice device, IEnumerable<string> names, CancellationToken ct = default(CancellationToken));

        /// <summary>Changes existing parameters.</summary>
        Task SetParametersAsync(VapixDevice device, NameValueCollection parameters, CancellationToken ct = default(CancellationToken));

        /// <summary>Adds a numbered group (the next free index of the names' letter) made from a template, and gives its name.</summary>
        Task<string> AddParametersAsync(VapixDevice device, string group, string template, NameValueCollection parameters, CancellationToken ct = default(CancellationToken));

        /// <summary>Removes the named parameters or groups.</summary>
        Task RemoveParametersAsync(VapixDevice device, IEnumerable<string> names, CancellationToken ct = default(CancellationToken));
    }

    /// <summary>
    ///     The parameter client over the simulated cameras.
    /// </summary>
    public class ParamClient : IParamClient
    {
        public Task<NameValueCollection> GetParametersAsync(VapixDevice device, IEnumerable<string> names, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(
                () =>
                {
                    var result = new NameValueCollection();
                    foreach (var parameter in SimulatedCameras.Connect(device).GetParameters(names))
                    {
                        result[parameter.Key] = parameter.Value;
                    }

                    return result;
                },
                ct);
        }

        public Task SetParametersAsync(VapixDevice device, NameValueCollection parameters, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).UpdateParameters(parameters.AllKeys.ToDictionary(k => k, k => parameters[k])), ct);
        }

        public Task<string> AddParametersAsync(VapixDevice device, string group, string template, NameValueCollection parameters, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).AddParameterGroup(group, parameters.AllKeys.ToDictionary(k => k, k => parameters[k])), ct);
        }

        public Task RemoveParametersAsync(VapixDevice device, IEnumerable<string> names, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() => SimulatedCameras.Connect(device).RemoveParameters(names), ct);
        }
    }
}
