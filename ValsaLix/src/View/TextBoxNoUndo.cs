namespace ValsaLix.View
{
    using System.Windows.Input;
    using System.Windows.Controls;

    /// <summary>
    /// TextBox with CommandBinding to disable soft undo/redo
    /// </summary>
    public class TextBoxNoUndo : TextBox
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxNoUndo"/> class.
        /// </summary>
        public TextBoxNoUndo()
        {
            // Add undo/redo binding so that we can intercept it and ignore it
            this.IsUndoEnabled = true;
            CommandBinding undoBinding = new CommandBinding
            {
                Command = ApplicationCommands.Undo
            };

            // Reporting CanExecute false with ContinueRouting lets the Undo command travel on to
            // ancestor bindings, so the application's undo runs instead of the text box's own.
            undoBinding.CanExecute += (sender, e) =>
                {
                    e.CanExecute = false;
                    e.ContinueRouting = true;
                };

            // Marking Executed as handled keeps the built-in TextBox undo from running if this
            // binding is invoked directly.
            undoBinding.Executed += (sender, e) => { e.Handled = true; };
            this.CommandBindings.Add(undoBinding);

            CommandBinding redoBinding = new CommandBinding
            {
                Command = ApplicationCommands.Redo
            };

            // Redo is routed onward to the application in the same way as Undo.
            redoBinding.CanExecute += (sender, e) =>
                {
                    e.CanExecute = false;
                    e.ContinueRouting = true;
                };

            redoBinding.Executed += (sender, e) => { e.Handled = true; };
            this.CommandBindings.Add(redoBinding);
        }

        #endregion
    }
}
