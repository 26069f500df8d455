/*
 * User control whose two string properties read and write the text of its two named text blocks
 * directly. They are plain CLR properties, so they cannot be binding targets in XAML.
 */
using System.Windows.Controls;

namespace WindDataVisual
{
    /// <summary>
    /// 产品标题：显示产品名称和公司名称
    /// </summary>
    public partial class ProductTitleControl : UserControl
    {
        public ProductTitleControl()
        {
            InitializeComponent();
        }

        public string ProductName
        {
            get { return _txtProductName.Text; }
            set { _txtProductName.Text = value; }
        }

        public string CompanyName
        {
            get { return _txtCompanyName.Text; }
            set { _txtCompanyName.Text = value; }
        }
    }
}
