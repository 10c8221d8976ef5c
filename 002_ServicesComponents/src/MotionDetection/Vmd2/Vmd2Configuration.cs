/*
 * Holds an include area and an exclude area as point sequences. Both must be non-null.
 */
namespace Services.Components.MotionDetection.Vmd2
{
    using System.Collections.Generic;
    using System.Drawing;

    using Telvonex.Core.Contracts;

    public class Vmd2Configuration
    {
        public Vmd2Configuration(
            IEnumerable<PointF> includeArea, IEnumerable<PointF> excludeArea)
        {
            Parameter.RequiresNotNull(includeArea);
            Parameter.RequiresNotNull(excludeArea);

            // Both sequences are stored as passed, so later changes to a caller's list show
            // through these properties.
            this.IncludeArea = includeArea;
            this.ExcludeArea = excludeArea;
        }

        public IEnumerable<PointF> IncludeArea { get; private set; }

        public IEnumerable<PointF> ExcludeArea { get; private set; }
    }
}
