namespace Telvonex.Themes
{
	/// <summary>
	/// Strings holding the keys for different style resources.
	/// </summary>
	public static class TelvonexStyles
	{
        /// <summary>
        /// x:Key for the default <see cref="Button" /> style.
		/// </summary>
		public static string ButtonDefaultStyleKey { get { return "ButtonDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="DialogWindow" /> style.
		/// </summary>
		public static string DialogWindowStyleKey { get { return "DialogWindow"; } }

        /// <summary>
        /// x:Key for the default <see cref="ConfigurationDialogWindow" /> style.
		/// </summary>
		public static string ConfigDialogWindowStyleKey { get { return "ConfigurationDialogWindow"; } }

        /// <summary>
        /// x:Key for the default <see cref="ListViewItem" /> style.
		/// </summary>
		public static string ListViewItemDefaultStyleKey { get { return "ListViewItemDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="GroupItem" /> style.
		/// </summary>
		public static string ListViewGroupDefaultStyleKey { get { return "ListViewGroupDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="CheckBox" /> style.
		/// </summary>
		public static string CheckBoxDefaultStyleKey { get { return "CheckBoxDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ComboBox" /> style.
		/// </summary>
		public static string ComboBoxDefaultStyleKey { get { return "ComboBoxDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ComboBoxItem" /> style.
		/// </summary>
		public static string ComboBoxItemDefaultStyleKey { get { return "ComboBoxItemDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="Hyperlink" /> style.
		/// </summary>
		public static string HyperlinkDefaultStyleKey { get { return "HyperlinkDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="GridViewColumnHeader" /> style.
		/// </summary>
		public static string GridViewColumnHeaderDefaultStyleKey { get { return "GridViewColumnHeaderDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="GroupBox" /> style.
        /// </summary>
        public static string GroupBoxDefaultStyleKey { get { return "GroupBoxDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="Image" /> style.
        /// </summary>
        public static string ImageDefaultStyleKey { get { return "ImageDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="Label" /> style.
        /// </summary>
        public static string LabelDefaultStyleKey { get { return "LabelDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ListBox" /> style.
        /// </summary>
        public static string ListBoxDefaultStyleKey { get { return "ListBoxDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ListBoxItem" /> style.
        /// </summary>
        public static string ListBoxItemDefaultStyleKey { get { return "ListBoxItemDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ListView" /> style.
        /// </summary>
        public static string ListViewDefaultStyleKey { get { return "ListViewDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="PasswordBox" /> style.
        /// </summary>
        public static string PasswordBoxDefaultStyleKey { get { return "PasswordDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ProgressBar" /> style.
        /// </summary>
        public static string ProgressBarDefaultStyleKey { get { return "ProgressBarDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="RadioButton" /> style.
        /// </summary>
        public static string RadioButtonDefaultStyleKey { get { return "RadioButtonDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="RepeatButton" /> style.
        /// </summary>
        public static string RepeatButtonDefaultStyleKey { get { return "RepeatButtonDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ScrollViewer" /> style.
        /// </summary>
        public static string ScrollViewerDefaultStyleKey { get { return "ScrollViewerDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="Slider" /> style.
        /// </summary>
        public static string SliderDefaultStyleKey { get { return "SliderDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="TabControl" /> style.
        /// </summary>
        public static string TabControlDefaultStyleKey { get { return "TabControlDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="TabItem" /> style.
        /// </summary>
        public static string TabItemDefaultStyleKey { get { return "TabItemDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="TextBlock" /> style.
        /// </summary>
        public static string TextBlockDefaultStyleKey { get { return "TextBlockDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="TextBox" /> style.
        /// </summary>
        public static string TextBoxDefaultStyleKey { get { return "TextBoxDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ToggleButton" /> style.
        /// </summary>
        public static string ToggleButtonDefaultStyleKey { get { return "ToggleButtonDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="ToolBar" /> style.
        /// </summary>
        public static string ToolBarDefaultStyleKey { get { return "ToolBarDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="TreeView" /> style.
        /// </summary>
        public static string TreeViewDefaultStyleKey { get { return "TreeViewDefaultStyleKey"; } }

        /// <summary>
        /// x:Key for the default <see cref="TreeViewItem" /> style.
        /// </summary>
        public static string TreeViewItemDefaultStyleKey { get { return "TreeViewItemDefaultStyleKey"; } }
    }
}
