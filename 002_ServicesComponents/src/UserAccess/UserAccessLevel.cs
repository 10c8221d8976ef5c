namespace Services.Components.UserAccess
{
    /// <summary>
    ///     The rights of the logged-in user; None until a log-in sets it.
    /// </summary>
    public enum UserAccessLevel
    {
        None,
        Administrator,
        Operator,
        Viewer
    }

    /// <summary>
    ///     Whether an account exists on the camera.
    /// </summary>
    public enum AccountExist
    {
        No,
        Yes
    }
}
