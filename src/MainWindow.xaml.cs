/*
 * Runs the main window of an image search. The entered query goes through CImageSearch, which
 * fetches an RSS-style XML reply from the URL in the SearchUrl app setting. Each /rss/channel/item
 * in the reply becomes a UserControl2 tile in wrapPanel, and the slider sets the side length of
 * new tiles and resizes existing ones. A context menu saves the linked image of every ticked tile
 * into a chosen folder, with file names taken from the cleaned titles. Errors from searching or
 * resizing are shown in a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
 
namespace NaverImageSearch
{    
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {        
        /// <summary>
        /// One search client is shared by every search in this window, and its key goes out as the
        /// key query parameter on each request.
        /// </summary>
        CImageSearch ImageSearch = new CImageSearch("YOUR_API_KEY");

        public MainWindow()
        {
            this.InitializeComponent();
        }

        // Event ButtonClick CloseForm
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // Event DownClick MoveForm
        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, which this handler's event
            // guarantees, so dragging the rectangle moves the window.
            this.DragMove();
        }   

        // Event Click Image Search
        private void button_search_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty box is refused, so a query of spaces is still sent.
            if (this.textbox_search.Text.Length == 0)
            {
                MessageBox.Show("검색어를 입력해주세요");
                return;
            }
            try
            {
                // Asks for up to 100 results starting at position 1. New tiles are added after any
                // tiles the panel already holds.
                XmlDocument doc = this.ImageSearch.Search(this.textbox_search.Text, 100, 1);

                XmlNodeList nodeList = doc.SelectNodes("/rss/channel/item");

                foreach (XmlNode item in nodeList)
                {
                    // If the title, link, thumbnail, sizeheight or sizewidth element is missing,
                    // the indexer returns null and InnerText throws, which ends in the catch
                    // below. Each tile starts with both width and height set to the current slider
                    // value.
                    this.wrapPanel.Children.Add(new UserControl2(item["title"].InnerText, item["link"].InnerText, item["thumbnail"].InnerText, item["sizeheight"].InnerText, item["sizewidth"].InnerText, this.slider.Value));
                }               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        // Event Slider Image
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while the XAML is still loading, before wrapPanel has been
            // assigned.
            if (this.wrapPanel == null)
                return;

            try
            {                       
                foreach (UserControl2 tile in this.wrapPanel.Children)
                {
                    tile.Width = this.slider.Value;
                    tile.Height = this.slider.Value;
                }            
            }
            catch(Exception ex)
            {                
                MessageBox.Show(ex.Message);
            }         
        }

        // Preview Image
        public BitmapImage LoadImage(string url)
        {
            try
            {
                // Returns null for an empty URL and for any failed download or decode, so callers
                // must handle null.
                if (string.IsNullOrEmpty(url))
                    return null;

                WebClient wc = new WebClient();
                wc.Proxy = null;
                byte[] imgByte = wc.DownloadData(url);
                wc.Dispose(); 
    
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
                    saveFolderPath = folderBrowserDlg.SelectedPath+"\\";
                }
                else
                {
                    return;
                }
            }

            int pos = 0;
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach(UserControl2 tile in this.wrapPanel.Children)
            {
                if (tile.checkbox.IsChecked == true)
                {
                    string filename = tile.title;

                    do
                    {                        
                        // Each pass removes the first invalid file-name character until none
                        // remain, so a title "a/b:c" becomes "abc".
                        pos = filename.IndexOfAny(Path.GetInvalidFileNameChars());
                        if (pos != -1)
                            filename = filename.Remove(pos, 1);

                    } while (pos != -1);                    

                    // Ticked tiles may share a title, so a repeated name gets a number, e.g. "a (2)".
                    string name = filename;
                    // The set ignores case, so "Cat" followed by "cat" gives "cat (2)". A third
                    // match tries "cat" and "cat (2)" before it takes "cat (3)".
                    for (int i = 2; !names.Add(filename); i++)
                        filename = name + " (" + i + ")";

                    WebClient wc = new WebClient();
                    wc.Proxy = null;
                    // DownloadFileAsync returns at once, and the image is written in the
                    // background under the cleaned title with a .jpg extension, whatever its real
                    // format.
                    wc.DownloadFileAsync(new Uri(tile.link), saveFolderPath + filename+".jpg");
                }
            }                            
        }

        // MainWindow Class Naver Open Api 대부분 소스 인용
        class CImageSearch
        {
            private string key;
            /// <summary>
            /// Hold the parsed reply and its total count from the most recent Search call.
            /// </summary>
            public XmlDocument XmlDoc;
            public int total;

            public CImageSearch(string key)
            {
                this.total = 0;
                this.key = key;
            }

            // Query를 이용해서 ImageSearch
            // target=image로 설정되어있음.
            // return : image검색 결과를 XmlDocument형으로 리턴.
            public XmlDocument Search(string query, int display, int start)
            {
                string rlt;
                using (WebClient wc = new WebClient())
                {
                    // 프록시 문제로 인한 사용하지 않는 다음 주석처럼 설정.
                    wc.Proxy = null;
                    // WebClient adds these pairs to the URL as its query string when
                    // DownloadString runs.
                    wc.QueryString.Add("key", this.key);
                    wc.QueryString.Add("target", "image");
                    wc.QueryString.Add("query", query);
                    wc.QueryString.Add("display", Convert.ToString(display));
                    wc.QueryString.Add("start", Convert.ToString(start));
                    wc.Encoding = Encoding.UTF8;

                    // 차후에 호출하게될 웹페이지 다운로드.
                    rlt = wc.DownloadString(System.Configuration.ConfigurationManager.AppSettings["SearchUrl"]);
                }

                // 다운한 내용을 가져온다.
                XmlDocument doc = new XmlDocument();
                // With no resolver, LoadXml does not fetch outside resources, such as a DTD named
                // in the reply.
                doc.XmlResolver = null;
                // The reply must have /rss/channel/total with an integer in it; otherwise the
                // lookup or Convert.ToInt32 throws and the caller shows the message.
                doc.LoadXml(rlt);

                // 결과 내용 중 total문에서 검색결과의 숫사를 얻어온다.
                this.total = Convert.ToInt32(doc.SelectSingleNode("/rss/channel").SelectSingleNode("total").InnerText);

                this.XmlDoc = doc;
                // 리턴.
                return doc;
            }
        }
    }
}
