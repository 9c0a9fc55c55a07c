using System;
using System.Windows.Controls;

namespace ValsaLix.View
{
    /// <summary>
    /// Entry box for a product key ("XXXX-XXXX-XXXX-XXXX"); raises KeyTextChanged on every edit.
    /// </summary>
    public class KeyControl : UserControl
    {
        private readonly TextBox textBox;

        public event EventHandler KeyTextChanged;

        public KeyControl()
        {
            textBox = new TextBox();
            textBox.CharacterCasing = CharacterCasing.Upper;
            textBox.MaxLength = 24;
            textBox.FontFamily = new System.Windows.Media.FontFamily("Consolas, Courier New");
            textBox.TextChanged += (s, e) =>
            {
                if (KeyTextChanged != null)
                {
                    KeyTextChanged(this, EventArgs.Empty);
                }
            };
            Content = textBox;
        }

        /// <summary>
        /// The text as typed, parsed by KeyParser.StringToKey.
        /// </summary>
        public string KeyText
        {
            get { return textBox.Text; }
        }
    }
}
