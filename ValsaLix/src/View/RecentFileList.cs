/*
 * Keeps a menu item's submenu in step with a most-recently-used list of file names. Assigning
 * FileMru moves the ListChanged subscription to the new list and rebuilds the submenu, and every
 * later ListChanged rebuilds it again. Each child item shares one command, which forwards an
 * OpenRecentEventArgs carrying the child's list index to this item's own Command.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;
using ValsaLix.MVVMLib;

namespace ValsaLix.View
{
    /// <summary>
    /// A menu item that implements a set of recent file names.
    /// </summary>
    public class RecentFileList : MenuItem
    {
        private MruList<string> fileMru;
        /// <summary>
        /// Shared by all child items; it does nothing when this item's Command is null.
        /// </summary>
        private ICommand submenuCommand;

        /// <summary>
        /// The most-recently used file list.
        /// </summary>
        public MruList<string> FileMru
        {
            get
            {
                return this.fileMru;
            }

            set
            {
                // Detach from the previous list so its changes no longer rebuild this menu.
                if (this.fileMru != null)
                {
                    this.fileMru.ListChanged -= This_ListChanged;
                }

                this.fileMru = value;
                if (this.fileMru != null)
                {
                    this.fileMru.ListChanged += This_ListChanged;
                }

                // Rebuild at once so the submenu matches the newly assigned list, null included.
                This_ListChanged(this, null);
            }
        }

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public RecentFileList()
        {
            this.IsEnabled = false;
            // No list is assigned yet, so this yields the blank placeholder and leaves the item
            // disabled.
            This_ListChanged(this, null);
            this.submenuCommand = new RelayCommand(arg =>
                {
                    if (this.Command != null) 
                    {
                        this.Command.Execute(arg);
                    }
                });
        }

        /// <summary>
        /// Respond to changes in the most-recently used file list.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void This_ListChanged(object sender, EventArgs e)
        {
            Items.Clear();
            if (this.fileMru == null || this.fileMru.Count == 0)
            {
                // When the list is null or empty, a single blank child stands in and the whole
                // item is disabled.
                MenuItem empty = new MenuItem();
                Items.Add(empty);
                IsEnabled = false;
            }
            else
            {
                for (int i = 0; i < this.fileMru.Count; i++)
                {
                    // Labels are 1-based while indexes are 0-based: index 0 holding "a.txt" shows
                    // as "1 a.txt".
                    string number = (i + 1).ToString(CultureInfo.CurrentCulture);
                    string name = this.fileMru[i];
                    MenuItem newItem = new MenuItem();
                    newItem.Header = number + " " + name;
                    newItem.Command = this.submenuCommand;
                    // Carries the 0-based index, so "1 a.txt" passes index 0.
                    newItem.CommandParameter = new OpenRecentEventArgs(i);
                    Items.Add(newItem);
                }

                this.IsEnabled = true;
            }
        }
    }
}
