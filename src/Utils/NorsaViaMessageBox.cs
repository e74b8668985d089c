/*
 * Shows each editor message in a modal MessageBox with the same caption and a single OK button, so
 * every call returns only once the user closes the box. The icon follows the kind of message: a
 * warning for a failed validation, information when a file cannot be edited or opened here, and an
 * error when a parsed part was dropped or a call has too many arguments.
 */
using System.Windows;

namespace NorsaVia.Utils
{
	/// <summary>
	/// The messages the editors show to the user.
	/// </summary>
	public static class NorsaViaMessageBox
	{
		public static void ShowEditorValidationError(string Message)
		{
			MessageBox.Show(Message, "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		public static void ShowFileIsReadOnlyAtThisTime()
		{
			MessageBox.Show("The file is read-only at this time: it is opened for editing elsewhere.", "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public static void ShowExpressionParseError()
		{
			MessageBox.Show("An expression could not be read and was left out.", "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public static void ShowInstructionParseError()
		{
			MessageBox.Show("An instruction could not be read and was left out.", "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public static void ShowRequestedFileOpenedExclusively()
		{
			MessageBox.Show("The requested file is opened exclusively elsewhere.", "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public static void ShowTooManyParametersError()
		{
			MessageBox.Show("The call has more arguments than the function has parameters.", "NorsaVia", MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
