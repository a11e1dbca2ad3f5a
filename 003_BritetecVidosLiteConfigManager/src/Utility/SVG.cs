/*
 * Renders SVG markup into Bitmap images. It first rewrites the root viewBox and a <g> transform so
 * the drawing fills the requested pixel size. It then loads the markup into a WinForms WebBrowser
 * and draws the control into a Bitmap once DocumentCompleted fires. File-based requests hash the
 * SVG text with SHA1 and look for a PNG, keyed by file name, size and scale, first in s_imageCache
 * and then on disk, where each PNG stores its hex hash in a tEXt entry. A non-null fresh render is
 * written back through Cache. String-based requests only consult the dictionary by hash and store
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.IO;


namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// All public entry points funnel into GetBitmap. Size.Empty means the pixel size is derived
    /// from the viewBox, and SizeF(1, 1) means no extra scaling.
    /// </summary>
    public class SVG
    {
        private const string viewBox = "viewBox";
        private const string transform = "transform";
        private const string scale = "scale(";

        /// <summary>
        /// When the SVG has a viewBox and the size is non-empty, GetBitmap recomputes the scale
        /// from size divided by the viewBox extent. The passed scale therefore only takes effect
        /// for SVGs without a viewBox, but it still forms part of the cache file name.
        /// </summary>
        public async static Task<Bitmap> ToBitmapFromFile( string file, Size size, SizeF scale )
        {
            return await GetBitmapFromFile( file, size, scale );
        }

        /// <summary>
        /// The pixel size becomes the viewBox extent times the scale, so a 24x24 viewBox with scale
        /// (2, 2) renders at 48x48. Without a viewBox the returned task fails, because no size is
        /// given.
        /// </summary>
        public async static Task<Bitmap> ToBitmapFromFile( string file, SizeF scale )
        {
            return await GetBitmapFromFile( file, Size.Empty, scale );
        }

        public async static Task<Bitmap> ToBitmapFromFile( string file, Size size )
        {
            return await GetBitmapFromFile( file, size, new SizeF(1, 1) );
        }

        public async static Task<Bitmap> ToBitmap( string svg, SizeF scale )
        {
            return await ToBitmapFromSvg( svg, Size.Empty, scale );
        }

        public async static Task<Bitmap> ToBitmap( string svg, Size size )
        {
            return await ToBitmapFromSvg( svg, size, new SizeF(1, 1) );
        }

        /// <summary>
        /// Splits the viewBox on single spaces and parses each token with invariant culture; a
        /// token that fails to parse becomes 0. The method returns true only for exactly four
        /// values: "0 0 24 24" gives [0, 0, 24, 24], while "0,0,24,24" (one token) or a double
        /// space (an extra empty token) gives a different count and false.
        /// </summary>
        private static bool TryGetViewBox(XmlElement element, out List<float> vba)
        {
            vba = new List<float>();

            if (!element.HasAttribute(viewBox))
            {
                return false;
            }

            var _viewBox = element.GetAttribute(viewBox);
            var result = _viewBox.Split(' ');

            vba = result.Select(x =>
            {
                float f;
                return float.TryParse(x, NumberStyles.Any, CultureInfo.InvariantCulture, out f) ? f : 0;
            }).ToList();

            return vba.Count == 4;
        }

        /// <summary>
        /// Finds the first "scale(" and returns its factors plus start, the index just after
        /// "scale(", and end, the index of the closing ")". GetBitmap uses these to cut the call
        /// out. For "translate(1 2) scale(2)", start is 21, end is 22 and the scale is (2, 2).
        /// Without "scale(" it returns false with scale (1, 1).
        /// </summary>
        private static bool TryGetScale(string transformAttribute, out SizeF scale, out int start, out int end)
        {
            scale = new SizeF(1f, 1f);
            start = -1;
            end = -1;

            if (string.IsNullOrEmpty(transformAttribute))
            {
                return false;
            }

            var s = transformAttribute.IndexOf("scale(");
            if (s == -1)
            {
                return false;
            }

            start = s + "scale(".Length;
            end = transformAttribute.IndexOf(")", start);

            if (end != -1)
            {
                var _scale = transformAttribute.Substring(start, end - start);
                var result = _scale.Split(' ');

                var s1 = result.Select(x =>
                {
                    float f;
                    return float.TryParse(x, NumberStyles.Any, CultureInfo.InvariantCulture, out f) ? f : 0;
                }).ToList();

                // A single value in scale( applies uniformly to both axes.
                scale = new SizeF(s1[0], s1.Count > 1 ? s1[1] : s1[0]);
                // Three or more values still set the scale from the first two but report false, so
                // the caller leaves the transform string unchanged.
                return s1.Count == 1 || s1.Count == 2;
            }
            else
            {
                throw new InvalidOperationException("Scale has no closing bracket");
            }
        }

        /// <summary>
        /// The name is resolved relative to the configuration XML folder and read whole as text.
        /// </summary>
        private static string LoadXML( string file )
        {
            return File.ReadAllText( ConfigXmlCollections.ConfigXmlCollectionFactory.ConfigXmlCollection.ConfigXmlPath + "/" + file );
        }

        /// <summary>
        /// Forward slashes become underscores, so a nested name maps to one flat file. For example,
        /// "icons/play.svg" with keys "32.00x32.00" and "1.00x1.00" becomes
        /// "icons_play.svg_32.00x32.00_1.00x1.00.png" in the bitmap cache folder. This path is also
        /// the dictionary key.
        /// </summary>
        private static string GetCacheFilePath(string fileName, string sizeKey, string scaleKey)
        {
            fileName = fileName.Replace("/", "_");
            return string.Format("{0}\\{1}_{2}_{3}.png", Config.GetBitmapCachePath(), fileName, sizeKey, scaleKey );
        }

        // cache given bitmap
        private static void Cache(Bitmap bitmap, byte[] hash, string fileName, string sizeKey = "", string scaleKey = "")
        {
            lock (s_imageCache)
            {
                string fn = GetCacheFilePath(fileName, sizeKey, scaleKey);
                if (s_imageCache.ContainsKey(fn))
                    s_imageCache[fn] = bitmap;
                else
                    s_imageCache.Add(fn, bitmap);

                var dir = Path.GetDirectoryName(fn);
                if (!Directory.Exists(dir)) 
                { 
                    Directory.CreateDirectory(dir);     // create also sub-directories if any
                }

                using var memstm = new MemoryStream();

                // The GDI+ bitmap is encoded to PNG in memory and decoded again with the WPF
                // codec, whose metadata query API can add the tEXt "hash" entry.
                bitmap.Save(memstm, ImageFormat.Png);
                memstm.Position = 0;

                var pngDec = new System.Windows.Media.Imaging.PngBitmapDecoder(memstm, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default);
			    var frame = pngDec.Frames.FirstOrDefault();
			    // A decoded frame's metadata is frozen, so a clone is edited and passed into the
			    // new frame.
			    var metadata = (System.Windows.Media.Imaging.BitmapMetadata)frame.Metadata.Clone();
			    metadata.SetQuery(@"/tEXt/{str=hash}", ToHexString(hash));


                var pngEnc = new System.Windows.Media.Imaging.PngBitmapEncoder();
                pngEnc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(frame, frame.Thumbnail, metadata, frame.ColorContexts));

                // FileMode.Create truncates an existing file, so a new render replaces an outdated
                // cache file.
                using var s = System.IO.File.Open(fn, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
                pngEnc.Save(s);
            }
        }

        // get cached bitmap or load & add it if it's not cached
        private static bool TryGetFromCache(out Bitmap result, string hash, string fileName, string sizeKey = "", string scaleKey = "")
        {
            result = null;
            lock (s_imageCache)
            {
                string fn = GetCacheFilePath(fileName, sizeKey, scaleKey);
                if (s_imageCache.TryGetValue(fn, out result))
                {
                    return true;
                }

                if (File.Exists(fn))
                {
                    using (Stream stream = new FileStream(fn, FileMode.Open, FileAccess.ReadWrite))
                    {
                        var pngDec = new System.Windows.Media.Imaging.PngBitmapDecoder(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.Default);
			            var frame = pngDec.Frames.FirstOrDefault();
			            var metadata = (System.Windows.Media.Imaging.BitmapMetadata)frame.Metadata;

                        if (metadata != null)
                        {
                            var h = metadata.GetQuery(@"/tEXt/{str=hash}")?.ToString();
			                if (!string.IsNullOrEmpty(h) && h.Equals(hash))
			                {
                                stream.Position = 0;
				                using (var loaded = new Bitmap(stream))
				                {
				                    // A Bitmap built from a stream needs that stream alive, so a
				                    // copy is taken before the file stream is disposed.
				                    result = new Bitmap(loaded);
				                }
			                }
                        }
                        stream.Close();
                    }
                }
            }
            return result != null;
        }

        #region caching
        /// <summary>
        /// Maps cache file paths to rendered bitmaps for the life of the process and also serves as
        /// the lock object. Every caller that hits an entry receives the same Bitmap instance.
        /// </summary>
        private static Dictionary<string, Bitmap> s_imageCache = new Dictionary<string, Bitmap>();
        // return hash of specified svg input
        private static byte[] GetHash(string svg)
        {
            byte[] result = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            using (SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                result = sha.ComputeHash(Encoding.UTF8.GetBytes(svg));
                sha.Clear();
            }
            stopwatch.Stop();
            long e = stopwatch.ElapsedMilliseconds;
            return result;
        }
        #endregion


        /// <summary>
        /// Two decimals with invariant culture, so Size(32, 24) becomes "32.00x24.00" and
        /// Size.Empty becomes "0.00x0.00". A Size argument converts implicitly to SizeF.
        /// </summary>
        private static string GetKey(SizeF size)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:f2}x{1:f2}", size.Width, size.Height);
        }

        private async static Task<Bitmap> GetBitmapFromFile( string file, Size size, SizeF scale )
        {
            Bitmap b = null;
            // The hash is computed over the file's contents.
            string svgText = LoadXML( file );
            // The lookup takes the hex form of the hash while Cache takes raw bytes, so GetHash
            // runs twice on a miss. A null render is not cached, and the next call renders again.
            if ( TryGetFromCache( out b, ToHexString(GetHash(svgText)), file, GetKey(size), GetKey(scale) ) )
            {
                return b;
            }

            b = await GetBitmap( svgText, size, scale );
            if ( b != null )
            {
                Cache( b, GetHash( svgText ), file, GetKey( size ), GetKey( scale ) );
            }
            return b;
        }

        /// <summary>
        /// Two lowercase hex digits per byte, so {0x0A, 0xFF} becomes "0aff".
        /// </summary>
        private static string ToHexString(byte[] input)
        {
            StringBuilder sb = new StringBuilder();
            foreach(byte hex in input)
            {
                sb.AppendFormat("{0:x2}", hex);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Only the in-memory dictionary is consulted, keyed by the markup's hex hash, and the
        /// rendered bitmap is returned without being stored.
        /// </summary>
        private async static Task<Bitmap> ToBitmapFromSvg( string svg, Size size, SizeF scale )
        {
            string key = ToHexString(GetHash(svg));

            Bitmap b = null;
            if (s_imageCache.TryGetValue(key, out b))
            {
                return b;
            }
            b = await GetBitmap(svg, size, scale);
            return b;
        }

        private async static Task<Bitmap> GetBitmap( string _svg, Size targetSize, SizeF targetScale )
        {
            var sw = new Stopwatch();
            sw.Start();

            XmlDocument xDocument = new XmlDocument();
            // XML parse errors are ignored here.
            try
            {
                xDocument.LoadXml( _svg );
            }
            catch {}

            var svgNodes = xDocument.GetElementsByTagName("svg");
            if ( svgNodes.Count > 0 )
            {
                if ( svgNodes[0] is XmlElement svg )
                {
                    if (TryGetViewBox(svg, out var _viewBox))
                    {
                        // The extent is vb[2] - vb[0] by vb[3] - vb[1]. With viewBox "0 0 24 24",
                        // an empty size and scale (2, 2), the size becomes 48x48, the scale 48 /
                        // 24 = 2, and the viewBox "0 0 48 48". A 32x16 size instead gives scale
                        // (1.333, 0.667) and viewBox "0 0 32 16".
                        var width = _viewBox[2] - _viewBox[0];
                        var height = _viewBox[3] - _viewBox[1];

                        if (targetSize.IsEmpty)
                        {
                            targetSize = new Size((int)(width * targetScale.Width), (int)(height * targetScale.Height));
                        }

                        // The scale is recomputed from the integer size, so truncation from the
                        // cast is carried through. A zero extent falls back to 1 instead of
                        // dividing by zero.
                        targetScale = new SizeF(width != 0 ? targetSize.Width / width : 1, height != 0 ? targetSize.Height / height : 1);

                        _viewBox[0] = _viewBox[0] * targetScale.Width;
                        _viewBox[2] = _viewBox[2] * targetScale.Width;
                        _viewBox[1] = _viewBox[1] * targetScale.Height;
                        _viewBox[3] = _viewBox[3] * targetScale.Height;

                        svg.SetAttribute(viewBox, string.Join(" ", _viewBox.Select(x => x.ToString(CultureInfo.InvariantCulture)).ToList()));
                    }
                    else
                    {
                        // Without a viewBox the caller's size becomes the viewBox, and the passed
                        // scale is applied later through the transform.
                        if (targetSize == Size.Empty)
                        {
                            throw new Exception("Size not defined in SVG and as method param");
                        }
                        svg.SetAttribute(viewBox, string.Format("0 0 {0} {1}", targetSize.Width, targetSize.Height));
                    }
                }
            }

            // The first <g> in document order receives the transform, wherever it is nested.
            var gNodes = xDocument.GetElementsByTagName("g");
            var g = gNodes.Count > 0 ? gNodes[0] as XmlElement : null;
            var newScale = string.Empty;

            if (g == null && svgNodes.Count > 0)
            {
                //
                // add <g> element to the end with existing content, so it can be scalled

                g = xDocument.CreateElement("g", svgNodes[0].NamespaceURI);

                // ToList takes a snapshot of the children first, because AppendChild moves each
                // node out of the live ChildNodes list being iterated.
                foreach (XmlNode e in svgNodes[0].ChildNodes.Cast<XmlNode>().ToList())
                {
                    g.AppendChild(e);
                }

                svgNodes[0].AppendChild(g);
            }

            // An existing scale( is multiplied into the target scale and cut out, other transforms
            // are kept, and the combined scale is appended. For example, "translate(5 5) scale(2)"
            // with target 1.5 becomes "translate(5 5)  scale(3 3)", with the leftover space plus
            // the separator.
            if (g.HasAttribute(transform))
            {
                var transformAttribute = g.GetAttribute(transform);
                var startIndex = transformAttribute.IndexOf("scale(");
                SizeF currentScale;
                int start, end;

                if (TryGetScale(transformAttribute, out currentScale, out start, out end))
                {
                    targetScale.Width *= currentScale.Width;
                    targetScale.Height *= currentScale.Height;

                    start -= "scale(".Length;
                    transformAttribute = transformAttribute.Remove(start, end + 1 - start);
                }

                if (transformAttribute.Length > 0)
                {
                    newScale = transformAttribute + " ";
                }
                newScale += string.Format(CultureInfo.InvariantCulture, "scale({0} {1})", targetScale.Width, targetScale.Height);
            }
            else if (targetScale.Width != 1 || targetScale.Height != 1)
            {
                newScale = string.Format(CultureInfo.InvariantCulture, "scale({0} {1})", targetScale.Width, targetScale.Height);
            }

            // newScale stays empty only when there is no transform and the scale is exactly (1,
            // 1); the <g> is then left untouched.
            if ( newScale.Length > 0 )
            {
                g.SetAttribute(transform, newScale);
            }

            // The semaphore starts at 0 with a maximum of 1, so the wait blocks until the handler
            // releases once. The CurrentCount check keeps a second release from exceeding the
            // maximum.
            var semaphore = new SemaphoreSlim(0, 1);
            // WebBrowser hosts an ActiveX control and needs an STA thread with a running message
            // loop for DocumentCompleted to fire.
            var web = new WebBrowser();
            WebBrowserDocumentCompletedEventHandler done = null;
            Bitmap bitmap = null;
            // The handler unsubscribes itself, sizes the control to the target pixels with scroll
            // bars off, and draws it into a new Bitmap.
            done = new WebBrowserDocumentCompletedEventHandler((object o, WebBrowserDocumentCompletedEventArgs a) =>
            {
                sw.Stop();
                var e = sw.ElapsedMilliseconds;
                web.DocumentCompleted -= done;
                web.Size = new Size( targetSize.Width, targetSize.Height );
                web.ScrollBarsEnabled = false;
                bitmap = new Bitmap( web.Width, web.Height );
                Rectangle rect = new Rectangle( new Point( 0, 0 ), web.Size );
                web.DrawToBitmap( bitmap, rect );
                if ( semaphore.CurrentCount == 0 )
                {
                    semaphore.Release();
                }
            });
            web.DocumentCompleted += done;
            var text = new StringBuilder();
            // An XML declaration and the SVG 1.1 doctype are placed before the markup; assigning
            // DocumentText starts the load.
            text.AppendLine("<?xml version=\"1.0\" standalone=\"yes\"?>");
            text.AppendLine("<!DOCTYPE svg PUBLIC \" -//W3C//DTD SVG 1.1//EN\" \"http://www.w3.org/Graphics/SVG/1.1/DTD/svg11.dtd\">");
            text.Append(xDocument.OuterXml);
            web.DocumentText = text.ToString();

            try
            {
                // WaitAsync returns false after 5 s instead of throwing. The handler is then
                // detached, and bitmap stays null unless the handler already ran.
                await semaphore.WaitAsync(5000); // max 5 s
            }
            catch {}

            web.DocumentCompleted -= done;
            web.Dispose();

            return bitmap;
        }
    }
}
