namespace ValsaLix.View
{
	using System;
	using System.Text;
	using System.Globalization;
	using System.Resources;
	using System.Reflection;
	using ValsaLix.MessageDialog;

	/// <summary>
	/// Class ProjectDialogBoxes.
	/// </summary>
	public static class ProjectDialogBoxes
	{
		/// <summary>
		/// Gets the resource manager.
		/// </summary>
		/// <returns>ResourceManager.</returns>
		private static ResourceManager GetResourceManager()
		{
			// A new manager is built on every call; resources are read from the
			// "ValsaLix.View.StringTable" table embedded in this assembly.
			return new ResourceManager("ValsaLix.View.StringTable", Assembly.GetExecutingAssembly());
		}

		/// <summary>
		/// Shows the unsaved changes prompt.
		/// </summary>
		/// <param name="canSave">if set to <c>true</c> [can save].</param>
		/// <returns>UnsavedChangesResult.</returns>
		public static UnsavedChangesResult ShowUnsavedChanges(bool canSave)
		{
			// GetString returns null for a missing key, and the Split below would then throw.
			ResourceManager resourceManager = GetResourceManager();
			string saveChangesTitle = resourceManager.GetString("saveChangesTitle");
			string saveChangesText = resourceManager.GetString("saveChangesText");
			string saveChangesButtonText = resourceManager.GetString("saveChangesButtonText");
			// The button text holds one label per button separated by '|'; its order must match
			// enabledButtons and the UnsavedChangesResult values.
			string[] buttons = saveChangesButtonText.Split('|');

			// Only the first button depends on canSave; the other two are always enabled.
			bool[] enabledButtons =
			{
				canSave,
				true,
				true
			};

			// ReSharper disable once PossibleInvalidCastException
			// ReSharper disable once RedundantExplicitArrayCreation
			return (UnsavedChangesResult)MessageBox.Show(saveChangesTitle, saveChangesText, MessageBoxType.Warning, buttons, enabledButtons);
		}

		/// <summary>
		/// Shows the file not found.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public static void ShowFileNotFound(string filename)
		{
			ResourceManager resourceManager = GetResourceManager();
			string title = resourceManager.GetString("fileNotFoundTitle");
			string text = resourceManager.GetString("fileNotFoundText");
			// The localized text is a format string whose {0} receives the file name, so a text
			// without a placeholder simply omits it.
			string message = string.Format(CultureInfo.CurrentCulture, text, filename);
			string okButtonText = resourceManager.GetString("okButtonText");

			MessageBox.Show(title, message, MessageBoxType.Error, okButtonText);
		}

		/// <summary>
		/// Shows the file permission error.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public static void ShowPermissionError(string filename)
		{
			// Same layout as ShowFileNotFound, differing only in the resource keys.
			ResourceManager resourceManager = GetResourceManager();
			string title = resourceManager.GetString("filePermissionErrorTitle");
			string text = resourceManager.GetString("filePermissionErrorText");
			string message = string.Format(CultureInfo.CurrentCulture, text, filename);
			string okButtonText = resourceManager.GetString("okButtonText");

			MessageBox.Show(title, message, MessageBoxType.Error, okButtonText);
		}

		/// <summary>
		/// Shows the file error.
		/// </summary>
		/// <param name="filename">The filename.</param>
		public static void ShowFileError(string filename)
		{
			// Same layout as ShowFileNotFound, differing only in the resource keys.
			ResourceManager resourceManager = GetResourceManager();
			string title = resourceManager.GetString("fileErrorTitle");
			string text = resourceManager.GetString("fileErrorText");
			string message = string.Format(CultureInfo.CurrentCulture, text, filename);
			string okButtonText = resourceManager.GetString("okButtonText");

			MessageBox.Show(title, message, MessageBoxType.Error, okButtonText);
		}
	}
}
