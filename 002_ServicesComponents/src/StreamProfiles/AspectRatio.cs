namespace Services.Components.StreamProfiles
{
    /// <summary>
    /// The width to height ratio of an image; Unknown is the default value.
    /// </summary>
    public enum AspectRatio
    {
        Unknown,
        SixteenByNine,
        SixteenByTen,
        FourByThree,
        FiveByFour,
        EightByThree
    }
}
