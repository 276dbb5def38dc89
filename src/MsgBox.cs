using System.Windows;

namespace AddModifyO365
{
    /// <summary>
    /// Message boxes owned by one of the program's windows, so they stay in front of it.
    /// </summary>
    public static class MsgBox
    {
        /// <summary>
        /// Shows text with an OK button, captioned with the owner's title.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text)
        {
            return MessageBox.Show(owner, text, owner.Title);
        }

        public static MessageBoxResult Show(Window owner, string caption, string text, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(owner, text, caption, button, image);
        }
    }
}
