/*
 * Shows the about window and, once its XAML is loaded, fills the product tile with fixed product
 * and company names.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace WindDataVisual
{
    /// <summary>
    /// AboutDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AboutDlg : Window
    {
        public AboutDlg()
        {
            InitializeComponent();
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            _productTileControl.ProductName = "风激光雷达";
            _productTileControl.CompanyName = "VELNONIA";
        }
    }
}
