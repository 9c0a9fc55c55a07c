/*
 * Script sidebar panel whose text box gets a context menu with the standard Paste command, plus a
 * button that pastes into the same box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValsaLix.View
{
  /// <summary>
  /// Interaction logic for SidebarScript.xaml
  /// </summary>
  public partial class SidebarScript : UserControl
  {
    public SidebarScript()
    {
      InitializeComponent();

      ContextMenu menu = new ContextMenu();
      menu.Items.Add(new MenuItem() { Header = "Paste", Command = ApplicationCommands.Paste});

      scriptBox.ContextMenu = menu;

      pasteButton.Click += (s, e) =>
        {
          scriptBox.Paste();
        };
    }
  }
}
