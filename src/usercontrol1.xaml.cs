using System.Windows;
using System.Windows.Controls;

namespace NaverImageSearch
{
    /// <summary>
    /// UserControl1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Shows only the empty 640 by 480 grid from its XAML.
        /// </summary>
        public UserControl1()
        {
            this.InitializeComponent();
        } 
    }
}
