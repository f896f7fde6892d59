using System.Windows;

namespace NaverImageSearch
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The startup window comes from StartupUri in the XAML.
        /// </summary>
        public App()
        {

        }
    }
}
