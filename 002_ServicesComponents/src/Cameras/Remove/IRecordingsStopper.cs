namespace Services.Components.Cameras.Remove
{
    /// <summary>
    ///     Stops the camera's recordings before the next operation.
    /// </summary>
    internal interface IRecordingsStopper : IRemoveCameraOperation
    {
    }
}
