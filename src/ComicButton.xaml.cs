/*
 * Wraps a button in a user control; Click handlers added or removed here go straight to the inner
 * HostButton, so its clicks reach them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.IO.IsolatedStorage;

namespace ComicsReader
{
    public partial class ComicButton : UserControl
    {
        public ComicButton()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler Click
        {
            add { HostButton.Click += value; }
            remove { HostButton.Click -= value; }
        }
    }
}
