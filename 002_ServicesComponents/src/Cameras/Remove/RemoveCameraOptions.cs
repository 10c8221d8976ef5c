/*
 * Immutable set of choices for removing a camera, read by RemoveOperationDecorator to decide which
 * wrappers go around the basic removal.
 */
namespace Services.Components.Cameras.Remove
{
    using Services.Components.NetworkAttachedStorage;

    public class RemoveCameraOptions
    {
        public RemoveCameraOptions(
            bool isStoppingRecordings,
            bool removePreviousRecordings,
            CameraNasInfo cameraNasInfo)
        {
            this.IsStoppingRecordings = isStoppingRecordings;
            this.RemovePreviousRecordings = removePreviousRecordings;
            this.CameraNasInfo = cameraNasInfo;
        }

        public bool IsStoppingRecordings { get; private set; }

        public bool RemovePreviousRecordings { get; private set; }

        /// <summary>
        /// Used only when RemovePreviousRecordings is true, where it is passed to the
        /// recordings-remover factory.
        /// </summary>
        public CameraNasInfo CameraNasInfo { get; private set; }
    }
}
