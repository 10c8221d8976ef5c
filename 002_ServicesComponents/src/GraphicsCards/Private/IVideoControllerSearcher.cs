namespace Services.Components.GraphicsCards.Private
{
    using System.Collections.Generic;

    /// <summary>
    /// Reads the machine's video controllers (WMI Win32_VideoController).
    /// </summary>
    internal interface IVideoControllerSearcher
    {
        /// <summary>
        /// Lists every video controller.
        /// </summary>
        IEnumerable<VideoController> ListControllers();
    }
}
