// The DOM of the browser-engine stand-in (see WebBrowser.cs): pages held by HtmlAgilityPack,
// wrapped in the Mono.WebBrowser.DOM interfaces that HtmlDocument and HtmlElement call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using HtmlAgilityPack;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class ElementCollection : ArrayList, IElementCollection
    {
        public ElementCollection(IEnumerable<Element> elements)
        {
            foreach (Element element in elements)
                Add(element);
        }

        IElement IElementCollection.this[int index]
        {
            get { return (IElement)base[index]; }
            set { base[index] = value; }
        }

        INode INodeList.this[int index]
        {
            get { return (INode)base[index]; }
            set { base[index] = value; }
        }
    }

    public class Node : INode
    {
        internal readonly HtmlNode node;
        private readonly Document owner;
        private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

        internal Node(Document owner, HtmlNode node)
        {
            this.owner = owner;
            this.node = node;
        }

        /// <summary>
        /// "onclick" and "click" name the same event.
        /// </summary>
        private static string EventKey(string name)
        {
            name = name.ToLowerInvariant();
            return name.StartsWith("on") ? name.Substring(2) : name;
        }

        private void Attach(string name, Delegate handler)
        {
            Delegate current;
            handlers.TryGetValue(EventKey(name), out current);
            handlers[EventKey(name)] = Delegate.Combine(current, handler);
        }

        private void Detach(string name, Delegate handler)
        {
            Delegate current;
            if (handlers.TryGetValue(EventKey(name), out current))
                handlers[EventKey(name)] = Delegate.Remove(current, handler);
        }

        public void FireEvent(string name)
        {
            Delegate current;
            if (!handlers.TryGetValue(EventKey(name), out current) || current == null)
                return;
            foreach (Delegate handler in current.GetInvocationList())
            {
                if (handler is NodeEventHandler)
                    WebBrowser.Raise(() => ((NodeEventHandler)handler)(this, new NodeEventArgs(this)));
                else
                    WebBrowser.Raise(() => handler.DynamicInvoke(this, EventArgs.Empty));
            }
        }

        public void AttachEventHandler(string name, EventHandler handler) { Attach(name, handler); }
        public void DetachEventHandler(string name, EventHandler handler) { Detach(name, handler); }
        public void AttachEventHandler(string name, Delegate handler) { Attach(name, handler); }
        public void DetachEventHandler(string name, Delegate handler) { Detach(name, handler); }

        public event NodeEventHandler Click
        {
            add { Attach("click", value); }
            remove { Detach("click", value); }
        }

        /// <summary>
        /// The page this node belongs to (the page itself for a Document).
        /// </summary>
        protected Document Page { get { return owner ?? (Document)this; } }

        public IDocument Owner { get { return Page; } }

        public INode Parent
        {
            get
            {
                HtmlNode parent = node.ParentNode;
                return (parent == null || parent.NodeType != HtmlNodeType.Element) ? null : Page.Wrap(parent);
            }
        }

        internal IEnumerable<Element> ChildElements
        {
            get { return node.ChildNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(Page.Wrap); }
        }

        public INode FirstChild { get { return ChildElements.FirstOrDefault(); } }
        public string LocalName { get { return node.Name; } }

        public NodeType Type { get { return (node.NodeType == HtmlNodeType.Document) ? NodeType.Document : NodeType.Element; } }

        public override bool Equals(object obj)
        {
            Node other = obj as Node;
            return other != null && other.node == node;
        }

        public override int GetHashCode()
        {
            return node.GetHashCode();
        }

        public IElementCollection GetElementsByTagName(string name)
        {
            return new ElementCollection(node.Descendants()
                .Where(n => n.NodeType == HtmlNodeType.Element && (name == "*" || string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)))
                .Select(Page.Wrap));
        }

        /// <summary>
        /// These members throw NotSupportedException in this stub, whereas a browser engine's DOM
        /// returns sibling, attribute and child nodes and lets them be changed.
        /// </summary>
        public INode LastChild { get { throw new NotSupportedException(); } }
        public INode Next { get { throw new NotSupportedException(); } }
        public INode Previous { get { throw new NotSupportedException(); } }
        public IAttributeCollection Attributes { get { throw new NotSupportedException(); } }
        public INodeList ChildNodes { get { throw new NotSupportedException(); } }
        public string Value { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IntPtr AccessibleObject { get { throw new NotSupportedException(); } }
        public INode InsertBefore(INode newChild, INode refChild) { throw new NotSupportedException(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw new NotSupportedException(); }
        public INode RemoveChild(INode child) { throw new NotSupportedException(); }
        public INode AppendChild(INode child) { throw new NotSupportedException(); }

        /// <summary>
        /// These events can be subscribed to, but nothing in this stub raises them; a browser
        /// engine raises them on user input.
        /// </summary>
        public event NodeEventHandler DoubleClick;
        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseOver;
        public event NodeEventHandler MouseUp;
        public event NodeEventHandler OnFocus;
        public event NodeEventHandler OnBlur;
    }

    public class Element : Node, IElement
    {
        internal Element(Document owner, HtmlNode node) : base(owner, node)
        {
        }

        /// <summary>
        /// The engine answers "className" with the class attribute, as Internet Explorer does.
        /// </summary>
        private static string AttributeName(string name)
        {
            name = name.ToLowerInvariant();
            return (name == "classname") ? "class" : name;
        }

        private bool IsTextValue(string name)
        {
            return node.Name == "textarea" && AttributeName(name) == "value";
        }

        public string GetAttribute(string name)
        {
            if (IsTextValue(name))
                return InnerText;
            return HtmlEntity.DeEntitize(node.GetAttributeValue(AttributeName(name), ""));
        }

        public void SetAttribute(string name, string value)
        {
            if (IsTextValue(name))
                InnerText = value;
            else
                node.SetAttributeValue(AttributeName(name), WebUtility.HtmlEncode(value ?? ""));
        }

        public bool HasAttribute(string name)
        {
            return node.Attributes[AttributeName(name)] != null;
        }

        public string InnerHTML
        {
            get { return node.InnerHtml; }
            set
            {
                node.InnerHtml = value ?? "";
                Document.AddImpliedTableBodies(node);
            }
        }

        public string InnerText
        {
            get { return HtmlEntity.DeEntitize(node.InnerText); }
            set { node.InnerHtml = WebUtility.HtmlEncode(value ?? ""); }
        }

        /// <summary>
        /// Only the whole page is replaced this way (WebBrowser.DocumentText).
        /// </summary>
        public string OuterHTML
        {
            get { return node.OuterHtml; }
            set
            {
                if (node.ParentNode == null || node.ParentNode.NodeType != HtmlNodeType.Document)
                    throw new NotSupportedException();
                Page.browser.Show(value, "about:blank");
            }
        }

        public string TagName { get { return node.Name.ToUpperInvariant(); } }
        public IElementCollection Children { get { return new ElementCollection(ChildElements); } }
        public IElementCollection All { get { return GetElementsByTagName("*"); } }

        public IElement AppendChild(IElement child)
        {
            HtmlNode childNode = ((Element)child).node;
            if (childNode.ParentNode != null)
                childNode.Remove();
            node.AppendChild(childNode);
            return child;
        }

        /// <summary>
        /// These do nothing in this stub, whereas a browser engine moves the input focus or scrolls
        /// the element into view.
        /// </summary>
        public void Blur() { }
        public void Focus() { }
        public void ScrollIntoView(bool alignWithTop) { }

        /// <summary>
        /// Layout, scroll and style values throw here, whereas a rendering engine computes them for
        /// the displayed page.
        /// </summary>
        public int ClientWidth { get { throw new NotSupportedException(); } }
        public int ClientHeight { get { throw new NotSupportedException(); } }
        public int ScrollHeight { get { throw new NotSupportedException(); } }
        public int ScrollWidth { get { throw new NotSupportedException(); } }
        public int ScrollLeft { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int ScrollTop { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int OffsetHeight { get { throw new NotSupportedException(); } }
        public int OffsetWidth { get { throw new NotSupportedException(); } }
        public int OffsetLeft { get { throw new NotSupportedException(); } }
        public int OffsetTop { get { throw new NotSupportedException(); } }
        public IElement OffsetParent { get { throw new NotSupportedException(); } }
        public string OuterText { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Style { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public int TabIndex { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool Disabled { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public System.IO.Stream ContentStream { get { throw new NotSupportedException(); } }
    }

    public class Document : Node, IDocument
    {
        internal readonly WebBrowser browser;
        private readonly string url;
        private readonly ConditionalWeakTable<HtmlNode, Element> elements = new ConditionalWeakTable<HtmlNode, Element>();

        static Document()
        {
            // an option holds its text, as in a browser
            HtmlNode.ElementsFlags.Remove("option");
        }

        internal Document(WebBrowser browser, string html, string url) : base(null, LoadHtml(html))
        {
            this.browser = browser;
            this.url = url;
        }

        private static HtmlNode LoadHtml(string html)
        {
            HtmlDocument hap = new HtmlDocument();
            hap.LoadHtml(html);
            AddImpliedTableBodies(hap.DocumentNode);
            return hap.DocumentNode;
        }

        /// <summary>
        /// Rows written straight into a table get a tbody around them, as a browser's parser does.
        /// </summary>
        internal static void AddImpliedTableBodies(HtmlNode root)
        {
            foreach (HtmlNode table in root.DescendantsAndSelf("table").ToList())
            {
                List<HtmlNode> rows = table.ChildNodes.Where(n => n.Name == "tr").ToList();
                if (rows.Count == 0)
                    continue;
                HtmlNode body = table.OwnerDocument.CreateElement("tbody");
                foreach (HtmlNode row in rows)
                {
                    row.Remove();
                    body.AppendChild(row);
                }
                table.AppendChild(body);
            }
        }

        internal Element Wrap(HtmlNode element)
        {
            return elements.GetValue(element, n => new Element(this, n));
        }

        private Element Find(string tag)
        {
            HtmlNode found = node.Descendants(tag).FirstOrDefault();
            return (found == null) ? null : Wrap(found);
        }

        public string Url { get { return url; } }

        public string Title
        {
            get
            {
                Element title = Find("title");
                return (title == null) ? "" : title.InnerText.Trim();
            }
            // Setting the title throws in this stub, whereas a browser DOM replaces the page
            // title.
            set { throw new NotSupportedException(); }
        }

        public IElement DocumentElement { get { return Find("html"); } }
        public IElement Body { get { return Find("body"); } }

        public IElement GetElementById(string id)
        {
            HtmlNode found = node.Descendants().FirstOrDefault(n => n.NodeType == HtmlNodeType.Element && n.GetAttributeValue("id", null) == id);
            return (found == null) ? null : Wrap(found);
        }

        public IElement CreateElement(string tag)
        {
            return Wrap(node.OwnerDocument.CreateElement(tag.ToLowerInvariant()));
        }

        /// <summary>
        /// Records the script; nothing runs it.
        /// </summary>
        public string InvokeScript(string script)
        {
            browser.Scripts.Add(script);
            return null;
        }

        /// <summary>
        /// These document-level collections, colors and properties throw in this stub instead of
        /// giving the page's values.
        /// </summary>
        public IElement Active { get { throw new NotSupportedException(); } }
        public string ActiveLinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElementCollection Anchors { get { throw new NotSupportedException(); } }
        public IElementCollection Applets { get { throw new NotSupportedException(); } }
        public string Background { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string BackColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Charset { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public string Cookie { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IDocumentType DocType { get { return null; } }
        public string Domain { get { throw new NotSupportedException(); } }
        public string ForeColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElementCollection Forms { get { throw new NotSupportedException(); } }
        public IElementCollection Images { get { throw new NotSupportedException(); } }
        public IDOMImplementation Implementation { get { throw new NotSupportedException(); } }
        public string LinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IElementCollection Links { get { throw new NotSupportedException(); } }
        public IStylesheetList Stylesheets { get { throw new NotSupportedException(); } }
        public string VisitedLinkColor { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public IWindow Window { get { throw new NotSupportedException(); } }
        public IAttribute CreateAttribute(string name) { throw new NotSupportedException(); }
        public IElement GetElement(int x, int y) { throw new NotSupportedException(); }
        public void Write(string text) { throw new NotSupportedException(); }

        public event EventHandler LoadStopped;
    }
}
