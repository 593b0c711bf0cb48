using System.Windows;

namespace Obtanix.ToolKit
{
	public enum UserSelection
	{
		Yes,
		No,
		Cancel
	}

	/// <summary>
	/// Dialog services for messages, questions and a wait state.
	/// </summary>
	public interface IUserInteraction
	{
		/// <summary>
		/// Window object that can be used as the parent window for all dialogs.
		/// </summary>
		/// <returns><b>null</b> if an owner is not available, otherwise, a valid WPF window object.</returns>
		object Owner { get; }

		void InformUser(string title, string message);

		void WarnUser(string title, string message);

		/// <summary>
		/// Returns true when the user picks Yes.
		/// </summary>
		bool WarnUserYesNo(string title, string message);

		void DisplayError(string title, string message);

		void DisplayErrorWithStopSign(string title, string message);

		bool AskUserYesNo(string title, string question);

		UserSelection AskUserYesNoCancel(string title, string question);

		/// <summary>
		/// Wait and StopWaiting bracket a wait period; IsWaiting tells whether one is active.
		/// </summary>
		void Wait();

		void StopWaiting();

		bool IsWaiting { get; }

		void SetOwner(Window window);
	}
}
