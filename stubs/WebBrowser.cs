// Stand-in for the WebBrowser control: Mono's has no browser engine on Debian (its Document stays null).
// It loads a page, runs the page's scripts with Jint, gives them document.getElementById (innerHTML,
// style.display) and window.external (ObjectForScripting), and paints the text of the visible
// elements, one block a line; a click on a javascript: link runs it. Only what the program calls.
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Jint;
using Jint.Runtime.Interop;

namespace System.Windows.Forms
{
    public class WebBrowser : Control
    {
        private static readonly string[] BLOCKS = { "div", "table", "tr", "br" };
        private readonly Dictionary<Rectangle, string> links = new Dictionary<Rectangle, string>();

        public object ObjectForScripting { get; set; }
        public HtmlDocument Document { get; private set; }
        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;

        public WebBrowser()
        {
            BackColor = Color.White;
            DoubleBuffered = true;
        }

        public void Navigate(string urlString)
        {
            Uri url = new Uri(Path.GetFullPath(urlString));
            Document = new HtmlDocument(this, File.ReadAllText(url.LocalPath));
            Invalidate();
            // The real control loads asynchronously and raises DocumentCompleted later; this stub
            // raises it before Navigate returns.
            if (DocumentCompleted != null)
                DocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs(url));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            links.Clear();
            Point pos = new Point(8, 8);
            if (Document != null)
                paint(e.Graphics, Document.Body.Children, null, ref pos);
        }

        private void paint(Graphics g, List<object> nodes, string href, ref Point pos)
        {
            foreach (object node in nodes)
            {
                HtmlElement element = node as HtmlElement;
                if (element == null)
                {
                    // There is no CSS layout: text runs left to right, and block tags only start a
                    // new line.
                    string text = Regex.Replace(WebUtility.HtmlDecode((string)node), @"\s+", " ");
                    if (text.Trim() == "")
                        continue;
                    Size size = TextRenderer.MeasureText(text, Font);
                    TextRenderer.DrawText(g, text, Font, pos, href == null ? ForeColor : Color.Blue);
                    if (href != null)
                        links[new Rectangle(pos, size)] = href;
                    pos.X += size.Width;
                }
                else if (element.Style.Display != "none" && element.Tag != "head")
                {
                    bool block = BLOCKS.Contains(element.Tag);
                    if (block)
                        newLine(ref pos);
                    paint(g, element.Children, element.Attribute("href") ?? href, ref pos);
                    if (block || element.Tag == "td")
                        pos.X += 16;
                }
            }
        }

        private void newLine(ref Point pos)
        {
            pos = new Point(8, pos.X > 8 ? pos.Y + Font.Height + 6 : pos.Y);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Only javascript: links act when clicked; the real control would also navigate to an
            // ordinary link.
            foreach (KeyValuePair<Rectangle, string> link in links.ToList())
                if (link.Key.Contains(e.Location) && link.Value.StartsWith("javascript:"))
                    Document.Execute(link.Value.Substring("javascript:".Length));
        }
    }

    public class HtmlDocument
    {
        private readonly WebBrowser browser;
        private readonly Engine engine;
        internal HtmlElement Body = new HtmlElement("body", "");

        internal HtmlDocument(WebBrowser browser, string html)
        {
            this.browser = browser;
            Regex script = new Regex("<script[^>]*>(.*?)</script>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Body.InnerHtml = script.Replace(html, "");
            engine = new Engine(options => options.SetTypeResolver(
                new TypeResolver { MemberNameComparer = StringComparer.OrdinalIgnoreCase }));
            engine.SetValue("document", this);
            engine.SetValue("external", browser.ObjectForScripting);
            engine.Execute("var window = this;");
            foreach (Match m in script.Matches(html))
                engine.Execute(m.Groups[1].Value);
        }

        public HtmlElement GetElementById(string id)
        {
            return Body.Find(id);
        }

        public object InvokeScript(string scriptName)
        {
            return InvokeScript(scriptName, new object[0]);
        }

        public object InvokeScript(string scriptName, object[] args)
        {
            object ret = engine.Invoke(scriptName, args).ToObject();
            browser.Invalidate();
            return ret;
        }

        internal void Execute(string script)
        {
            engine.Execute(script);
            browser.Invalidate();
        }
    }

    public class HtmlElement
    {
        private static readonly string[] VOID = { "br", "meta", "img" };
        private readonly string attributes;
        internal readonly string Tag;
        internal List<object> Children = new List<object>();

        internal HtmlElement(string tag, string attributes)
        {
            Tag = tag;
            this.attributes = attributes;
            Style.Display = Regex.IsMatch(attributes, @"display\s*:\s*none") ? "none" : "";
        }

        /// <summary>
        /// In the real HtmlElement, Style is the element's inline style text; here it is an object
        /// holding only Display, read from display:none when the element is built.
        /// </summary>
        public HtmlStyle Style { get; } = new HtmlStyle();

        internal string Attribute(string name)
        {
            Match m = Regex.Match(attributes, "\\b" + name + "\\s*=\\s*\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        internal HtmlElement Find(string id)
        {
            if (Attribute("id") == id)
                return this;
            return Children.OfType<HtmlElement>().Select(child => child.Find(id)).FirstOrDefault(found => found != null);
        }

        private static string outerHtml(object node)
        {
            HtmlElement element = node as HtmlElement;
            if (element == null)
                return (string)node;
            return "<" + element.Tag + element.attributes + ">"
                + (VOID.Contains(element.Tag) ? "" : element.InnerHtml + "</" + element.Tag + ">");
        }

        public string InnerHtml
        {
            get { return String.Concat(Children.Select(outerHtml)); }
            set
            {
                Stack<HtmlElement> open = new Stack<HtmlElement>();
                open.Push(new HtmlElement(Tag, attributes));
                foreach (Match m in Regex.Matches(value ?? "", @"<!--.*?-->|<!.*?>|<(/?)(\w+)([^>]*?)/?>|[^<]+", RegexOptions.Singleline))
                {
                    string tag = m.Groups[2].Value.ToLower();
                    if (!m.Groups[2].Success)
                    {
                        if (!m.Value.StartsWith("<"))
                            open.Peek().Children.Add(m.Value);
                    }
                    else if (m.Groups[1].Value == "/")
                    {
                        if (open.Take(open.Count - 1).Any(element => element.Tag == tag))
                            while (open.Pop().Tag != tag) { }
                    }
                    else
                    {
                        HtmlElement element = new HtmlElement(tag, m.Groups[3].Value);
                        open.Peek().Children.Add(element);
                        if (!VOID.Contains(tag) && !m.Value.EndsWith("/>"))
                            open.Push(element);
                    }
                }
                Children = open.Last().Children;
            }
        }
    }

    public class HtmlStyle
    {
        public string Display { get; set; }
    }
}
