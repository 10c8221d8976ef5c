namespace Services.Components.InternetAccess
{
    /// <summary>
    ///     A camera's internet access state, as the configuration and the monitoring tell it.
    /// </summary>
    public enum SiteCameraState
    {
        Disabled,
        CheckingCameraParameters,
        NatEnabled,
        CameraParametersEnabled,
        Enabling,
        Disabling,
        Verifying,
        Verified,
        Unresolvable,
        IncompatibleNetwork,
        Failing,
        Canceled,
        NoContact,
        InvalidCredentials,
        CameraError,
        NoContactMyTelvonex,
        InvalidCredentialsMyTelvonex,
        CameraMyTelvonexCommunicationError,
        CommunicationError
    }
}
