using System;

namespace Core.Components.NetworkAttachedStorage
{

    /// <summary>
    /// Convert between Nas storage units
    /// </summary>
    /// <remarks>
    /// Conversions are needed because LinkStation use GB units in most data fields.
    /// </remarks>
    class Convert 
    {
        /// <summary>
        /// Convert MB to GB
        /// </summary>
        /// <param name="quotaMB">Quota to convert</param>
        /// <returns>GB value</returns>
        /// <remarks>
        /// If MB value is negative or 0 it will be returned without any conversion.
        /// Otherwise the conversion will be rounded up
        /// </remarks>
        public static int MbToGb(int quotaMB)
        {
            // Zero and negative values are returned unchanged.
            if (quotaMB <= 0)
            {
                return quotaMB;
            }
            // Rounds up to whole GB: 1 MB gives 1, 1024 MB gives 1, 1025 MB gives 2, and 1500 MB
            // gives 2 (1.46 rounded up).
            return (int)Math.Ceiling(quotaMB / 1024.0);
        }

    }
}
