// Stand-in for the browser engine of the WebBrowser control (on Windows: Internet Explorer's).
// Mono loads it when MONO_BROWSER_ENGINE=webkit is set (assembly "mono-webkit", type
// Mono.WebKit.WebBrowser). It loads a page's file into a DOM (HtmlAgilityPack), raises the load
// events synchronously, answers the DOM calls of HtmlDocument/HtmlElement, keeps event handlers
// and raises them on FireEvent, and records script calls without running them. No drawing, no
// script engine; members nothing calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser, INavigation
    {
        /// <summary>
        /// Every script the program asked the page to run, e.g. "eval ('init(\"a\",\"all\")');".
        /// </summary>
        public readonly List<string> Scripts = new List<string>();

        private Document document;
        private System.Windows.Forms.WebBrowser owner;
        private int navigations;
        private bool cancelled;

        public WebBrowser()
        {
            document = new Document(this, "<html><head></head><body></body></html>", "about:blank");
        }

        /// <summary>
        /// Runs a handler of the program; an exception is reported on stderr and the engine goes
        /// on, as the message loop of the real control reports it and the program goes on.
        /// </summary>
        internal static void Raise(Action raise)
        {
            try
            {
                raise();
            }
            catch (System.Exception ex)
            {
                Console.Error.WriteLine("mono-webkit: exception in an event handler: " + ex);
            }
        }

        public bool Load(IntPtr handle, int width, int height)
        {
            owner = System.Windows.Forms.Control.FromHandle(handle) as System.Windows.Forms.WebBrowser;
            if (owner != null)
            {
                // Subscribed before the program's own handlers, so that they see what they see with
                // the real engine: the page being left while Navigating (Mono's control drops it
                // before raising the event), and the page's title in DocumentCompleted (Mono's
                // control knows it only once the page has been asked for).
                owner.Navigating += (sender, e) => documentReady.SetValue(owner, true);
                owner.DocumentCompleted += (sender, e) => { var loaded = owner.Document; };
            }
            return true;
        }

        private static readonly FieldInfo documentReady = typeof(System.Windows.Forms.WebBrowserBase).GetField("documentReady", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo pageOfControl = typeof(System.Windows.Forms.WebBrowser).GetField("document", BindingFlags.NonPublic | BindingFlags.Instance);

        internal void Show(string html, string url)
        {
            if (owner != null)
                pageOfControl.SetValue(owner, null);
            document = new Document(this, html, url);
            Raise(() => LoadCommited?.Invoke(this, new LoadCommitedEventArgs(url)));
            Raise(() => LoadFinished?.Invoke(this, new LoadFinishedEventArgs(url)));
        }

        #region INavigation

        /// <summary>
        /// Loads the page synchronously. The control does not hand Navigating's Cancel back, so it
        /// is read here after the program's handlers; a page replaced by another navigation from
        /// inside a handler, or a file that does not exist, is not loaded either.
        /// </summary>
        public void Go(string url)
        {
            int navigation = ++navigations;
            cancelled = false;
            if (owner != null && navigation == 1)
                owner.Navigating += (sender, e) => cancelled = e.Cancel;
            Raise(() => LoadStarted?.Invoke(this, new LoadStartedEventArgs(url, "")));
            if (navigation != navigations || cancelled)
                return;
            Uri uri = new Uri(url);
            if (uri.IsFile && File.Exists(uri.LocalPath))
                Show(File.ReadAllText(uri.LocalPath, Encoding.UTF8), uri.AbsoluteUri);
        }

        public void Go(string url, LoadFlags flags)
        {
            Go(url);
        }

        public void Reload()
        {
            Go(document.Url);
        }

        public void Reload(ReloadOption option)
        {
            Go(document.Url);
        }

        public void Stop()
        {
        }

        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 0; } }
        public bool Back() { throw new NotSupportedException(); }
        public bool Forward() { throw new NotSupportedException(); }
        public void Home() { throw new NotSupportedException(); }
        public void Go(int index) { throw new NotSupportedException(); }
        public void Go(int index, bool relative) { throw new NotSupportedException(); }

        #endregion

        #region IWebBrowser

        public bool Initialized { get { return true; } }
        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return this; } }
        public bool Offline { get; set; }
        public IWindow Window { get { throw new NotSupportedException(); } }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }

        public void Render(byte[] data)
        {
            Render(Encoding.UTF8.GetString(data));
        }

        public void Render(string html)
        {
            Show(html, "about:blank");
        }

        public void Render(string html, string uri, string contentType)
        {
            Show(html, uri);
        }

        public void ExecuteScript(string script)
        {
            Scripts.Add(script);
        }

        public event NodeEventHandler KeyDown;
        public event NodeEventHandler KeyPress;
        public event NodeEventHandler KeyUp;
        public event NodeEventHandler MouseClick;
        public event NodeEventHandler MouseDoubleClick;
        public event NodeEventHandler MouseDown;
        public event NodeEventHandler MouseEnter;
        public event NodeEventHandler MouseLeave;
        public event NodeEventHandler MouseMove;
        public event NodeEventHandler MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;

        #endregion
    }
}
