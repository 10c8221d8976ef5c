namespace Services.Components.StreamingSessions
{
    using Telvonex.Core.Contracts;

    /// <summary>
    /// The video information of a stream: the six elements of the matrix that transforms image
    /// coordinates into view coordinates.
    /// </summary>
    public class VideoInformation
    {
        public VideoInformation(float[] transformationMatrixElements)
        {
            Parameter.RequiresNotNull(transformationMatrixElements, "transformationMatrixElements");

            this.TransformationMatrixElements = transformationMatrixElements;
        }

        public float[] TransformationMatrixElements { get; private set; }
    }
}
