using System.Windows;

namespace melvimex
{
	//! 簡単なメッセージボックス
	public static class SimpleMessageBox
	{
		public static void ShowMessage(Window owner, string message)
		{
			if (owner != null)
			{
				MessageBox.Show(owner, message);
			}
			else
			{
				MessageBox.Show(message);
			}
		}
	}
}
