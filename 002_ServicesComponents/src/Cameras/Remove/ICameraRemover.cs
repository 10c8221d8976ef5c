namespace Services.Components.Cameras.Remove
{
    /// <summary>
    ///     Removes the camera from the camera list.
    /// </summary>
    internal interface ICameraRemover : IRemoveCameraOperation
    {
    }
}
