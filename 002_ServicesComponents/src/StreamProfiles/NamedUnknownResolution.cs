/*
 * Stands for a resolution known only by name, passing zero for both numeric base-constructor
 * arguments.
 */
using System;
using Telvonex.Core.Contracts;

namespace Services.Components.StreamProfiles
{
    public class NamedUnknownResolution : NamedResolution
    {
        public NamedUnknownResolution(String resolutionName)
            : base(0, 0, resolutionName) { }
    }
}
