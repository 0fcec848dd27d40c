/*
 * Loads the artboard tool control's XAML layout; the class adds no logic of its own.
 */
using GarroTra.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace GarroTra.View
{
    /// <summary>
    /// ArtboardTool.xaml 的交互逻辑
    /// </summary>
    public partial class ArtboardTool : UserControl
    {
        public ArtboardTool()
        {
            InitializeComponent();
        }
    }
}
