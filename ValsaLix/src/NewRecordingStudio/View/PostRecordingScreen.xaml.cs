/*
 * Code-behind for the post-recording screen that wires a hyperlink to open its address.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Cryptography;

namespace ValsaLix.NewRecordingStudio.View
{
    public partial class PostRecordingScreen : UserControl
    {
        public PostRecordingScreen()
        {
            InitializeComponent();

            twitterLink.NavigateUri = new Uri("http://twitter.com/examplestudio");
            // Process.Start hands the address to the shell, which opens it in the default browser.
            twitterLink.RequestNavigate += (s, e) => { Process.Start(twitterLink.NavigateUri.ToString()); };
        }
    }
}
