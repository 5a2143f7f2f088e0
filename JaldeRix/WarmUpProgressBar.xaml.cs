/*
 * Uses its own instance as DataContext, so its XAML binds straight to properties such as
 * ProgressBarColour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace JaldeRix
{
    /// <summary>
    /// Interaction logic for WarmUpProgressBar.xaml
    /// </summary>
    public partial class WarmUpProgressBar : UserControl
    {        
        public Brush ProgressBarColour { get; set; }

        public WarmUpProgressBar()
        {
            InitializeComponent();
            DataContext = this;            
        }
    }
}
