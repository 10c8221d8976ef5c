namespace Telvonex.Themes
{
	/// <summary>
	/// Strings holding the keys for different style resources.
	/// </summary>
	public static class WizardStyles
	{
        /// <summary>
        /// x:Key for the main instructions label.
		/// </summary>
		public static string MainInstructionsStyleKey { get { return "MainInstructionsStyleKey"; } }
    }
}
