/*
 * Wraps a camera removal operation in another one according to the given remove options.
 */
namespace Services.Components.Cameras.Remove
{
    internal interface IRemoveOperationDecorator
    {
        IRemoveCameraOperation DecorateWithSpecifiedOptions(IRemoveCameraOperation removeCameraOperation, RemoveCameraOptions removeCameraOptions);
    }
}
