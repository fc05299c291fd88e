// Stand-in for the ExpressionDark theme's message box (not available here): shows a plain
// Windows message box with the buttons and icon asked for.
using System.Windows.Forms;

namespace ExpressionDark
{
    public static class DarkMessageBox
    {
        public enum Buttons { OK, OKCancel, YesNo, YesNoCancel }

        public enum Icon { None, Information, Question, Warning, Error }

        public static DialogResult Show(string text, string caption = "", Buttons buttons = Buttons.OK, Icon icon = Icon.None)
        {
            MessageBoxButtons b = buttons == Buttons.OKCancel ? MessageBoxButtons.OKCancel
                : buttons == Buttons.YesNo ? MessageBoxButtons.YesNo
                : buttons == Buttons.YesNoCancel ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OK;
            MessageBoxIcon i = icon == Icon.Information ? MessageBoxIcon.Information
                : icon == Icon.Question ? MessageBoxIcon.Question
                : icon == Icon.Warning ? MessageBoxIcon.Warning
                : icon == Icon.Error ? MessageBoxIcon.Error : MessageBoxIcon.None;
            return MessageBox.Show(text, caption, b, i);
        }
    }
}
