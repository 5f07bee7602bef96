/*
 * Holds the text or formatted text, row height and command for one action sheet entry. All of
 * these are set only by its constructors. Height defaults to 44.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace BrilaRo.CustomComponents {
    public class ActionSheetMenuItem {
        public string Text { get; private set; }
        public double Height { get; private set; }
        public ICommand Command { get; private set; }
        public FormattedString FormattedText { get; private set; }
        const double _defaultItemHeight = 44;

        public ActionSheetMenuItem(string text, ICommand command, double height = _defaultItemHeight) {
            Text = text;
            Height = height;
            Command = command;
        }

        /// <summary>
        /// Takes styled text instead of plain text, and leaves Text null.
        /// </summary>
        public ActionSheetMenuItem(FormattedString formattedString, ICommand command, double height = _defaultItemHeight) {
            FormattedText = formattedString;
            Height = height;
            Command = command;
        }
    }
}
