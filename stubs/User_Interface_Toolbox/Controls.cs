// Stand-in for the User_Interface_Toolbox controls: a clickable image (or, without an image, its tool tip's first
// letter), a clickable text, and an about window that shows its view model's lines and can be shown again after the
// user closed it. They are no ButtonBase, so MouseLeftButtonUp reaches the program's handlers.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Elviria_UIT.ViewModels;

namespace Elviria_UIT.Controls
{
    public class TextButton : ContentControl
    {
        public TextButton()
        {
            Cursor = Cursors.Hand;
            MinWidth = 18;
            Padding = new Thickness(4, 0, 4, 0);
            HorizontalContentAlignment = HorizontalAlignment.Center;
            Background = Brushes.Gainsboro;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
        }
    }

    public class ImageButton : TextButton
    {
        public ImageSource Source { get; set; }

        public ImageButton()
        {
            MinHeight = 24;
            MinWidth = 24;
            Loaded += (s, e) => Content = Source != null
                ? (object)new Image { Source = Source }
                : new TextBlock { Text = ((ToolTip as string) ?? "?").Substring(0, 1), VerticalAlignment = VerticalAlignment.Center };
        }
    }

    public class AboutBox : Window
    {
        public AboutBox(AboutBox_ViewModel viewModel)
        {
            AssemblyName program = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            Title = "About " + program.Name;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            var lines = new StackPanel { Margin = new Thickness(12) };
            lines.Children.Add(new TextBlock { Text = program.Name, FontWeight = FontWeights.Bold });
            if (viewModel.ShowDetails)
                lines.Children.Add(new TextBlock { Text = "Version " + program.Version });
            foreach (string line in viewModel.Lines)
                lines.Children.Add(new TextBlock { Text = line, Margin = new Thickness(0, 6, 0, 0) });
            Content = lines;
        }

        /// <summary>Closing only hides the window, so Show can bring it back.</summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}

namespace Elviria_UIT.ViewModels
{
    public class AboutBox_ViewModel
    {
        public AboutBox_ViewModel(bool showDetails, System.Collections.Generic.List<string> lines)
        {
            ShowDetails = showDetails;
            Lines = lines;
        }

        /// <summary>Also show the program's version.</summary>
        public bool ShowDetails { get; }

        public System.Collections.Generic.List<string> Lines { get; }
    }
}
