/*
 * Opens a WPF window with the given title and size, and sends its embedded web browser control to
 * the given URL as soon as it is built.
 */
using System;
using System.Windows;

namespace MAMP.Windows {
    public partial class WebBrowserWindow : Window {
        
        public WebBrowserWindow(String WindowTitle, String NavigateUrl, Int32 Width, Int32 Height){
            InitializeComponent();

            this.Title = WindowTitle;
            this.Width = Width;
            this.Height = Height;

            webbrowser.Navigate (NavigateUrl);        
        }
    }
}
