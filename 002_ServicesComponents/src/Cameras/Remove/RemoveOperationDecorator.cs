/*
 * Builds the chain of remove operations that matches a RemoveCameraOptions value. Each of the
 * three factories supplied through the constructor takes an operation and returns a wrapper around
 * it. DecorateWithSpecifiedOptions picks which factories to apply.
 */
namespace Services.Components.Cameras.Remove
{
    using System;

    using Services.Components.NetworkAttachedStorage;

    internal class RemoveOperationDecorator : IRemoveOperationDecorator
    {
        private readonly Func<IRemoveCameraOperation, IRecordingsStopper> decorateWithRecordingsStopper;

        private readonly Func<IRemoveCameraOperation, CameraNasInfo, IRecordingsRemover>
            decorateWithRecordingsRemover;

        private readonly Func<IRemoveCameraOperation, INasConfigurator> decorateWithNasConfigurator;

        public RemoveOperationDecorator(
            Func<IRemoveCameraOperation, IRecordingsStopper> decorateWithRecordingsStopper,
            Func<IRemoveCameraOperation, CameraNasInfo, IRecordingsRemover> decorateWithRecordingsRemover,
            Func<IRemoveCameraOperation, INasConfigurator> decorateWithNasConfigurator)
        {
            this.decorateWithNasConfigurator = decorateWithNasConfigurator;
            this.decorateWithRecordingsStopper = decorateWithRecordingsStopper;
            this.decorateWithRecordingsRemover = decorateWithRecordingsRemover;
        }

        public IRemoveCameraOperation DecorateWithSpecifiedOptions(
            IRemoveCameraOperation removeCameraOperation,
            RemoveCameraOptions removeCameraOptions)
        {
            var result = removeCameraOperation;

            // RemovePreviousRecordings takes precedence: when both flags are true only the
            // recordings remover and NAS configurator are applied, and the recordings stopper is
            // skipped.
            if (removeCameraOptions.RemovePreviousRecordings)
            {
                // The recordings remover wraps the given operation and the NAS configurator wraps
                // that, so the configurator is the outermost layer returned.
                result = this.decorateWithNasConfigurator(this.decorateWithRecordingsRemover(
                    result,
                    removeCameraOptions.CameraNasInfo));
            }
            else if (removeCameraOptions.IsStoppingRecordings)
            {
                result = this.decorateWithRecordingsStopper(result);
            }

            // With neither flag set, the operation passed in is returned unwrapped.
            return result;
        }
    }
}
