using System;
using System.Windows.Input;

namespace ValsaLix.MVVMLib
{
    public static class CommandBindingHelper
    {
        /// <summary>
        /// Binds a command to the two delegates, which receive the command parameter. The binding is
        /// registered for the owner class and added to the given collection, so it works through
        /// class routing and through a window that attaches the collection.
        /// </summary>
        public static void CreateBinding(ICommand command, Type ownerType, CommandBindingCollection commandBindings,
            Action<object> execute, Predicate<object> canExecute)
        {
            var binding = new CommandBinding(
                command,
                (sender, e) => execute(e.Parameter),
                (sender, e) => e.CanExecute = canExecute(e.Parameter));

            CommandManager.RegisterClassCommandBinding(ownerType, binding);
            commandBindings.Add(binding);
        }
    }
}
