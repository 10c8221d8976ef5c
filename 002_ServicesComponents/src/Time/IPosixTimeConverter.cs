namespace Services.Components.Time
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Telvonex.Core.Contracts;
    using Services.Components.Time.Private;

    /// <summary>
    ///     The members of <see cref="PosixTimeConverter" />.
    /// </summary>
    public interface IPosixTimeConverter
    {
        /// <summary>Create posix string.</summary>
        string CreatePosixString(TimeZoneInfo timeZoneInfo, DateTime time);

        /// <summary>Has correct id.</summary>
        bool HasCorrectId(string posixValue);
    }
}
