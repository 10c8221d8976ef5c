/*
 * Wraps a camera installation failure as a serializable exception and, when the inner cause is a
 * VapixException, also keeps that cause in a typed property that is written into the serialization
 * data.
 */
namespace Services.Components.InstallCameras
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    using Telvonex.Vapix;

    [Serializable]
    public class CameraInstallException : Exception
    {
        public CameraInstallException(string message, Exception innerException = null)
            : base(message, innerException)
        {
            if (innerException != null)
            {
                // The as cast leaves the property null when the inner exception is of any other
                // type.
                this.VapixException = innerException as VapixException;
            }
        }

        public VapixException VapixException { get; private set; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("VapixException", this.VapixException);
        }
    }
}
