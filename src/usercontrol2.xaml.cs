/*
 * Shows one search result as a square tile that holds its title, full-image link, thumbnail URL
 * and reported size strings; the main window reads these when it saves ticked tiles. The
 * string-based constructor downloads the thumbnail on a worker thread and assigns it back on the
 * constructing thread, while the other constructor takes an image that is already loaded.
 * Double-clicking toggles the tile's checkbox, and its menu item saves only this tile's linked
 * image into a chosen folder.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NaverImageSearch
{
    /// <summary>
    /// UserControl2.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UserControl2 : UserControl
    {
        /// <summary>
        /// Public so that MainWindow can read title and link when saving. sizeheight and sizewidth
        /// are kept as the raw strings from the reply.
        /// </summary>
        public string title = "";
        public string link = "";
        public string thumbnail = "";
        public string sizeheight = "";
        public string sizewidth = ""; 
        public UserControl2()
        {
            this.InitializeComponent();            
        }

        /// <summary>
        /// Uses an image the caller already has, so nothing is downloaded.
        /// </summary>
        public UserControl2(ImageSource image, string title, string link, string thumbnail, string sizeheight, string sizewidth, double size)
        {
            this.InitializeComponent();
            this.myImage.ImageSource = image;
            this.title = title;
            this.link = link;
            this.thumbnail = thumbnail;
            this.sizeheight = sizeheight;
            this.sizewidth = sizewidth;

            this.Width = size;
            this.Height = size;
        }

        /// <summary>
        /// Loads the thumbnail on a worker thread and shows it once the download ends, so the
        /// calling thread is not blocked.
        /// </summary>
        public UserControl2(string title, string link, string thumbnail, string sizeheight, string sizewidth, double size)
        {
            this.InitializeComponent();            
            this.title = title;
            this.link = link;
            this.thumbnail = thumbnail;
            this.sizeheight = sizeheight;
            this.sizewidth = sizewidth;

            this.Width = size;
            this.Height = size;

            // Frozen so the image made on the worker thread can be used by this tile's thread.
            Task.Run(() =>
            {
                // LoadImage catches its own errors and returns null, so t.Result never throws and
                // a failed thumbnail leaves the tile blank. The continuation uses the scheduler
                // captured in this constructor, so the constructor must run on a thread with a
                // synchronization context, such as the WPF UI thread.
                BitmapImage img = this.LoadImage(this.thumbnail);
                if (img != null)
                    img.Freeze();
                return img;
            }).ContinueWith(t => this.myImage.ImageSource = t.Result, TaskScheduler.FromCurrentSynchronizationContext());

            // Set right away, so the title shows as a tooltip even before the thumbnail arrives.
            this.ToolTip = title;
        }

        // Preview Image
        public BitmapImage LoadImage(string url)
        {
            try
            {
                // An empty URL and any download or decode failure both give null.
                if (string.IsNullOrEmpty(url))
                    return null;

                byte[] imgByte;
                using (WebClient wc = new WebClient())
                {
                    wc.Proxy = null;
                    imgByte = wc.DownloadData(url);
                }

                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = new MemoryStream(imgByte);
                img.EndInit();

                return img;
            }
            catch
            {
                return null;
            }
        }

        // Mouse RightButton Click Save File
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            string saveFolderPath = "";
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (folderBrowserDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    saveFolderPath = folderBrowserDlg.SelectedPath + "\\";
                }
                else
                {
                    return;
                }
            }

            int pos = 0;

            // Cleaned the same way as in MainWindow's save, but only this tile is saved and no
            // number is added for a repeated name.
            string filename = this.title;

            do
            {                
                pos = filename.IndexOfAny(Path.GetInvalidFileNameChars());
                if (pos != -1)
                    filename = filename.Remove(pos, 1);

            } while (pos != -1);  

            WebClient wc = new WebClient();
            wc.Proxy = null;
            // Returns at once, and the file is written in the background.
            wc.DownloadFileAsync(new Uri(this.link), saveFolderPath + filename + ".jpg");    
    
        }

        // Checkbox Check UnChecked
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state stays null;
            // MainWindow saves only the tiles whose value is true.
            this.checkbox.IsChecked = !this.checkbox.IsChecked;
        }
    }
}
