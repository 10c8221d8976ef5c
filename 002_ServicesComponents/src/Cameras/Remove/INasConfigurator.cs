namespace Services.Components.Cameras.Remove
{
    /// <summary>
    ///     Runs the next operation, turning a failed NAS or camera call into false.
    /// </summary>
    internal interface INasConfigurator : IRemoveCameraOperation
    {
    }
}
