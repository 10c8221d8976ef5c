/*
 * Installs, starts, stops and configures a video motion detection application on a camera, with
 * every device call going through the application client. InstallAndStartAsync lists the installed
 * applications. If the application named by ApplicationName is present it is started; otherwise
 * the packaged file is uploaded from assembly resources, then started and given a default include
 * area. Configuration changes are read-modify-write: the current XML is fetched, merged with a
 * Vmd2Configuration by the XML builder, and written back, with one retry under other credentials
 * on a wrong-password reply. The status-returning operations map contact, credential and protocol
 * failures to Vmd2Status values, while the configuration methods report failures by throwing.
 */
namespace Services.Components.MotionDetection.Vmd2.Private
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Linq;
    using Telvonex.Core;
    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;
    using Telvonex.Core.Threading;
    using Telvonex.Vapix;
    using Telvonex.Vapix.Applications;
    using global::Core.Components.IO;
    using Services.Components.Cameras;

    internal class Vmd2Service : IVmd2Service
    {
        /// <summary>
        /// Name of the embedded application package, loaded as a resource stream and uploaded only
        /// when the application is not already on the device.
        /// </summary>
        private const string VmdFileName = "TELVONEX_Video_Motion_Detection_2_2-0.eap";
        /// <summary>
        /// Serves both to detect an installed copy, by exact case-sensitive comparison with each
        /// listed name, and to address the application in the start, stop and configuration calls.
        /// </summary>
        private const string ApplicationName = "VideoMotionDetection";

        /// <summary>
        /// Four corners of a rectangle spanning x from -0.98 to 0.98 and y from -0.97 to 0.97,
        /// listed in the order (+,+), (+,-), (-,-), (-,+).
        /// </summary>
        private static readonly IEnumerable<PointF> DefaultIncludeArea =
            new PointF[] { new PointF(0.98f, 0.97f), new PointF(0.98f, -0.97f), new PointF(-0.98f, -0.97f), new PointF(-0.98f, 0.97f) };

        /// <summary>
        /// Default settings: the rectangle above as the include area and no exclude points. They
        /// are written only after a fresh upload and start, so a device that already had the
        /// application keeps its existing configuration.
        /// </summary>
        private static readonly Vmd2Configuration DefaultMDConfiguration =
            new Vmd2Configuration(DefaultIncludeArea, Enumerable.Empty<PointF>());

        private readonly IApplicationClient applicationClient;
        private readonly IAssemblyResourceLoader assemblyResourceLoader;
        private readonly IXmlBuilder xmlBuilder;
        private readonly IXmlParser xmlParser;

        /// <summary>
        /// Initializes a new instance of the <see cref="Services.Components.MotionDetection.Vmd2.Private.Vmd2Service" /> class.
        /// </summary>
        /// <param name="applicationClient">The application client.</param>
        /// <param name="assemblyResourceLoader">The assembly resource loader interface.</param>
        /// <param name="xmlBuilder">The XML builder.</param>
        /// <param name="xmlParser">The XML parser.</param>
        public Vmd2Service(
            IApplicationClient applicationClient,
            IAssemblyResourceLoader assemblyResourceLoader,
            IXmlBuilder xmlBuilder,
            IXmlParser xmlParser)
        {
            this.applicationClient = applicationClient;
            this.assemblyResourceLoader = assemblyResourceLoader;
            this.xmlBuilder = xmlBuilder;
            this.xmlParser = xmlParser;
        }

        /// <summary>
        /// Installs and starts the async.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Vmd2Status</returns>
        public Task<Vmd2Status> InstallAndStartAsync(VapixDevice device, CancellationToken cancellationToken)
        {
            device.RequiresNotNull();
            Log.Debug("UploadAsync {0}", device);

            return
                this.applicationClient.ListInstalledApplicationsAsync(device, cancellationToken)
                    .Then(
                        listedApps =>
                            {
                                Log.Info("Camera applications (ACAP) installed on device {0} are: {1}", device, ApplicationsToString(listedApps));
                                // For example, if the list contains an application named
                                // "VideoMotionDetection", the upload is skipped and only a start
                                // is issued; an empty list or any other names lead to the upload
                                // path.
                                if (IsApplicationInstalled(listedApps))
                                {
                                    return this.StartApplicationAsync(device, cancellationToken);
                                }

                                return this.UploadApplicationAsync(device, cancellationToken);
                            })
                    .Catch()
                    .Exception(
                        (NoContactException e) =>
                        {
                            // Failures in listing, and in the start or upload chained after it,
                            // are turned into status values here rather than surfacing as faulted
                            // tasks.
                            Log.Warn("No contact on camera {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.NoContact;
                        })
                    .Catch()
                    .Exception(
                        (InvalidCredentialsException e) =>
                        {
                            Log.Warn("Invalid credentials on camera {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.InvalidCredentials;
                        })
                    .Catch()
                    .Exception(
                        (VapixProtocolException e) =>
                        {
                            Log.Warn("VapixProtocolException error {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            // A protocol error while listing is treated like "not installed", so
                            // the service tries the upload path instead of reporting an error.
                            return this.UploadApplicationAsync(device, cancellationToken);
                        })
                    .Catch()
                    .Exception(
                        (Exception e) =>
                        {
                            // Any exception not matched by the handlers above ends as a plain
                            // Error status.
                            Log.Warn("Very Unknown error {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.Error;
                        });
        }

        /// <summary>
        /// Stops the specified VMD 2 camera.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Vmd2Status</returns>
        public Task<Vmd2Status> StopAsync(VapixDevice device, CancellationToken cancellationToken)
        {
            device.RequiresNotNull(nameof(device));
            Log.Debug("StopAsync {0}", device);

            // The stop result enum is reduced to Ok or Error by HandleStopApplicationResult, and
            // the three exception kinds are mapped below.
            return
                this.applicationClient.StopApplicationAsync(device, ApplicationName, cancellationToken)
                    .Then((ApplicationControlResult removeResult) => HandleStopApplicationResult(device, removeResult))
                    .Catch()
                    .Exception(
                        (NoContactException e) =>
                        {
                            Log.Warn("No contact on camera {0}, port {1}, stop VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.NoContact;
                        })
                    .Catch()
                    .Exception(
                        (InvalidCredentialsException e) =>
                        {
                            Log.Warn("Invalid credentials on camera {0}, port {1}, stop VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.InvalidCredentials;
                        })
                    .Catch()
                    .Exception(
                        (VapixProtocolException e) =>
                        {
                            // Protocol errors during stop are logged and reported as Error; unlike
                            // the install path, no fallback is attempted.
                            Log.Warn("Unknown error {0}, port {1}, stop VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.Error;
                        });
        }

        /// <summary>
        /// Gets the configuration async.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Vmd2Configuration</returns>
        /// <exception cref="VapixProtocolException">Unable to parse xml</exception>
        public Task<Vmd2Configuration> GetConfigurationAsync(
            VapixDevice device,
            CancellationToken cancellationToken)
        {
            device.RequiresNotNull();

            // The raw configuration XML is turned into a Vmd2Configuration by the parser. An
            // XmlException from parsing is rethrown wrapped in a VapixProtocolException, so
            // callers see malformed replies as protocol errors.
            return
                this.applicationClient.GetApplicationConfigurationAsync(device, ApplicationName, cancellationToken)
                    .Then(configurationXml => this.xmlParser.ParseConfiguration(configurationXml))
                    .Catch()
                    .ExceptionAndThrow(
                        (XmlException e) => { throw new VapixProtocolException("Unable to parse xml", e); });
        }

        /// <summary>
        /// Updates the configurations.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task</returns>
        /// <exception cref="VapixProtocolException">Vmd2ConfigurationResult</exception>
        public Task UpdateConfigurationAsync(VapixDevice device, Vmd2Configuration configuration, CancellationToken cancellationToken)
        {
            device.RequiresNotNull();
            configuration.RequiresNotNull();

            // Read-modify-write: the device's current XML is fetched first so the builder applies
            // the new configuration onto that document, and the result is written through the
            // wrong-password retry helper.
            return this.applicationClient.GetApplicationConfigurationAsync(device, ApplicationName, cancellationToken)
                .Then(oldConfig => this.xmlBuilder.UpdateConfiguration(oldConfig, configuration))
                .Then(newConfig => this.FixedUpdateConfigurationUserAsync(device, newConfig, cancellationToken))
                .Then(result =>
                {
                    // A failed write result becomes an exception. Its message is "Update error"
                    // directly followed by the error type and message, with no separators.
                    if (!result.IsSuccess)
                        throw new VapixProtocolException("Update error" + result.ErrorType + result.ErrorMessage, null);
                });
        }

        private static string ApplicationsToString(IEnumerable<CameraApplication> listedApps)
        {
            // For applications named "A" and "B" this yields "A, B"; an empty list yields an empty
            // string.
            return string.Join(", ", listedApps.Select(application => application.Name));
        }

        private static Vmd2Status HandleStopApplicationResult(VapixDevice device, ApplicationControlResult stopResult)
        {
            // Only Success counts as a stopped application; every other result is logged with its
            // code and reported as Error.
            if (stopResult == ApplicationControlResult.Success)
            {
                return Vmd2Status.Ok;
            }

            Log.Warn("Error when stopping VMD application {0}, port {1}, errorcode {2}", device.Address, device.Port, stopResult);
            return Vmd2Status.Error;
        }

        private Task<Vmd2Status> UploadApplicationAsync(VapixDevice device, CancellationToken cancellationToken)
        {
            // The stream is opened before the upload call and is owned by this method. It stays
            // open through the upload and its handlers and is closed by the Finally at the end of
            // the chain.
            var resourceStream = this.GetVideoMotionApplicationStream();

            return
                    this.applicationClient.UploadApplicationAsync(device, resourceStream, cancellationToken)
                    .Then((ApplicationUploadResult result) => HandleUploadResultAsync(device, cancellationToken, result))
                    .Catch()
                    .Exception(
                        (NoContactException e) =>
                        {
                            Log.Warn("No contact on camera {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.NoContact;
                        })
                    .Catch()
                    .Exception(
                        (InvalidCredentialsException e) =>
                        {
                            Log.Warn("Invalid credentials on camera {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.InvalidCredentials;
                        })
                    .Catch()
                    .Exception(
                        (VapixProtocolException e) =>
                        {
                            Log.Warn("VapixProtocolException error {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.Error;
                        })
                    .Catch()
                    .Exception(
                        (Exception e) =>
                        {
                            Log.Warn("Very Unknown error {0}, port {1}, Upload VMD application, {2}", device.Address, device.Port, e);
                            return Vmd2Status.Error;
                        })
                    .Finally(() => { resourceStream.Close(); });
        }

        private static bool IsApplicationInstalled(IEnumerable<CameraApplication> listedApps)
        {
            return listedApps.Any(app => app.Name == ApplicationName);
        }

        private Task<Vmd2Status> HandleUploadResultAsync(VapixDevice device, CancellationToken cancellationToken, ApplicationUploadResult result)
        {
            if (result == ApplicationUploadResult.Success)
            {
                // The start result is passed on unchanged when it is not Ok, so a failed start
                // skips the configuration write. For example, an Error start returns Error, and an
                // Ok start returns the status of SetDefaultConfigurationAsync.
                return this.StartApplicationAsync(device, cancellationToken)
                    .Then(startResult => startResult != Vmd2Status.Ok
                        ? TaskBuilder.FromResult(startResult)
                        : this.SetDefaultConfigurationAsync(device, cancellationToken));
            }

            // Any upload result other than Success is logged with its code and ends as Error
            // without a start attempt.
            Log.Warn("Error when uploading VMD 2.1 on camera {0}, port {1}, errorcode {2}", device.Address, device.Port, result);
            return TaskBuilder.FromResult(Vmd2Status.Error);
        }

        /// <summary>
        /// When the token is omitted, a default CancellationToken is used, which is never
        /// cancelled.
        /// </summary>
        private Task<Vmd2Status> StartApplicationAsync(VapixDevice device, CancellationToken cancellationToken = new CancellationToken())
        {
            return
                this.applicationClient.StartApplicationAsync(device, ApplicationName, cancellationToken)
                    .Then(
                        startResult =>
                        {
                            // AlreadyRunning is accepted as Ok, so starting an application that is
                            // already running is not an error.
                            if (startResult == ApplicationControlResult.Success || startResult == ApplicationControlResult.AlreadyRunning)
                            {
                                return TaskBuilder.FromResult(Vmd2Status.Ok);
                            }

                            Log.Warn("Error when starting VMD 2.1 on camera {0}, port {1}, errorcode {2}", device.Address, device.Port, startResult);
                            return TaskBuilder.FromResult(Vmd2Status.Error);
                        });
        }

        private Task<Vmd2Status> SetDefaultConfigurationAsync(VapixDevice device, CancellationToken cancellationToken)
        {
            // This is the same read-modify-write sequence as UpdateConfigurationAsync, applied
            // with DefaultMDConfiguration, but a failed write is reported as a status instead of
            // being thrown.
            return this.applicationClient.GetApplicationConfigurationAsync(device, ApplicationName, cancellationToken)
                .Then(oldConfig => this.xmlBuilder.UpdateConfiguration(oldConfig, DefaultMDConfiguration))
                .Then(newConfig => this.FixedUpdateConfigurationUserAsync(device, newConfig, cancellationToken))
                .Then(configResult =>
                {
                    // A failure is logged with its error type and message and becomes Error;
                    // success becomes Ok.
                    if (configResult.IsSuccess) return Vmd2Status.Ok;
                    Log.Warn("Error configuring VMD 2.1 on camera {0}, port {1}, error type {2}, error message {3}", 
                        device.Address, device.Port, configResult.ErrorType, configResult.ErrorMessage);
                    return Vmd2Status.Error;

                });

        }

        private async Task<ApplicationResult> FixedUpdateConfigurationUserAsync(VapixDevice device, XDocument newConfig, CancellationToken ct)
        {
            var result =
            await this.applicationClient.SetApplicationConfigurationAsync(device, ApplicationName, newConfig, ct);

            // Only the WrongPassword error type triggers a retry, and it is tried exactly once.
            if (result.ErrorType == ApplicationErrorType.WrongPassword)
            {
                Log.Warn("Invalid password - trying with root {0}:{1}", device.Address, device.Port);
                // Builds a copy of the device with the same address, port, password and security
                // mode, but with the user name taken from DefaultCredentials and null as the last
                // constructor argument.
                var rootCredentialsDevice = new VapixDevice(device.Address, device.Port,
                    new NetworkCredential(DefaultCredentials.TelvonexUserName, device.Credentials.Password), device.SecurityMode, null);
                // The retry's result is returned as-is, even if it fails again.
                return
                       await
                       this.applicationClient.SetApplicationConfigurationAsync(rootCredentialsDevice, ApplicationName, newConfig, ct);
            }

            // Success and every error type other than WrongPassword are returned without any
            // retry.
            return result;

        }

        private Stream GetVideoMotionApplicationStream()
        {
            // The caller takes ownership of the returned stream and must close it, which
            // UploadApplicationAsync does in its Finally.
            return this.assemblyResourceLoader.GetResourceStreamFromName(VmdFileName);
        }
    }
}
