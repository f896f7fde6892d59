// Stand-in for Naver's Open API image search, which can no longer be reached: it answers the
// program's search on this machine with the .png files of one folder, and serves those files.
using System;
using System.Buffers.Binary;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace NaverOpenApi
{
    /// <summary>
    /// Answers image searches with an RSS-style XML list built from the folder's .png names, and
    /// serves those files. Unlike Naver's API, it ignores the client id and secret headers. Its
    /// reply holds only total and the items, with no lastBuildDate, start or display elements.
    /// </summary>
    public static class Program
    {
        // Arguments: the listening prefix, e.g. http://localhost:8080/, and the image folder.
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Serving " + folder + " at " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context, folder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            string path = request.Url.AbsolutePath;
            string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
            string image = path.StartsWith("/images/") ? Uri.UnescapeDataString(path.Substring(8)) : null;

            if (path == "/search")
            {
                WriteSearch(request, response, files, folder);
            }
            else if (files.Contains(image))
            {
                byte[] bytes = File.ReadAllBytes(Path.Combine(folder, image));
                response.ContentType = "image/png";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        // Matches are the .png names holding the query, case-insensitively, in name order;
        // the answer holds their total and the matches from the start-th, at most display of them.
        static void WriteSearch(HttpListenerRequest request, HttpListenerResponse response, string[] files, string folder)
        {
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
            string word = query["query"] ?? "";
            // A missing display becomes zero here, so no items come back, where Naver defaults to
            // ten. A missing start becomes zero, and Skip(-1) skips nothing, so it acts like
            // Naver's default of one.
            int display = Convert.ToInt32(query["display"]);
            int start = Convert.ToInt32(query["start"]);
            string[] matches = files
                .Where(name => name.EndsWith(".png") && Path.GetFileNameWithoutExtension(name).Contains(word, StringComparison.OrdinalIgnoreCase))
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToArray();
            string server = request.Url.GetLeftPart(UriPartial.Authority);

            MemoryStream body = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter xml = XmlWriter.Create(body, settings))
            {
                xml.WriteStartElement("rss");
                xml.WriteStartElement("channel");
                xml.WriteElementString("total", matches.Length.ToString());
                foreach (string name in matches.Skip(start - 1).Take(display))
                {
                    // A PNG's width and height stand big-endian at bytes 16 and 20 of its header.
                    byte[] header = new byte[24];
                    using (FileStream file = File.OpenRead(Path.Combine(folder, name)))
                    {
                        file.ReadExactly(header, 0, 24);
                    }
                    string url = server + "/images/" + Uri.EscapeDataString(name);

                    xml.WriteStartElement("item");
                    xml.WriteElementString("title", Path.GetFileNameWithoutExtension(name));
                    xml.WriteElementString("link", url);
                    xml.WriteElementString("thumbnail", url);
                    xml.WriteElementString("sizeheight", BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20)).ToString());
                    xml.WriteElementString("sizewidth", BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16)).ToString());
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
            }

            response.ContentType = "text/xml; charset=utf-8";
            body.WriteTo(response.OutputStream);
        }
    }
}
