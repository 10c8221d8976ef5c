namespace Services.Components.Cameras.Remove
{
    /// <summary>
    ///     Removes the camera's recordings from its network share (and the camera's folder on the NAS) before the next operation.
    /// </summary>
    internal interface IRecordingsRemover : IRemoveCameraOperation
    {
    }
}
