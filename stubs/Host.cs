// Stand-in for the Welririx framework: the host's part. It starts applets for a user, posts
// control values, raises events by name and keeps the commands sent back; PageHost renders a page
// of the web root through ASP.NET in-process. Not the maker's code; written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using Welririx.Core;
using Welririx.UI.Web.Controls;

namespace Welririx.UI.Web
{
    public class AppletHost
    {
        private readonly List<VisualApplet> m_applets = new List<VisualApplet>();

        public AppletHost(string strWebRoot, User user)
        {
            WebRoot = strWebRoot;
            User = user;
            Session = new Hashtable();
            Commands = new List<Command>();
        }

        public string WebRoot { get; private set; }
        public User User { get; private set; }
        public Hashtable Session { get; private set; }
        /// <summary>Every command any applet sent back, in order.</summary>
        public List<Command> Commands { get; private set; }
        /// <summary>The applet that receives the next post and event: the newest one still open.</summary>
        public VisualApplet Current { get { return m_applets.Count == 0 ? null : m_applets[m_applets.Count - 1]; } }

        internal Result Start(VisualApplet applet, Func<Result> init)
        {
            applet.Attach(this);
            m_applets.Add(applet);
            return applet.Start(init);
        }

        internal void Remove(VisualApplet applet)
        {
            m_applets.Remove(applet);
        }

        /// <summary>Starts an applet with InitView, or InitView(args) when args are given.</summary>
        public Result Start<T>(object args = null) where T : VisualApplet, new()
        {
            T applet = new T();
            return Start(applet, () => args == null ? applet.InitView() : applet.InitView(args));
        }

        /// <summary>Starts a contained applet inside a host applet, with InitViewEx.</summary>
        public Result StartContained<T>(AppletDelegate parent, object key) where T : ContainedVisualApplet, new()
        {
            T applet = new T { ParentDelegate = parent };
            return Start(applet, () => applet.InitViewEx(key, new UserControlContainer { ID = "ucc" + typeof(T).Name }));
        }

        public void Post(string strControl, object value)
        {
            Current.Post(strControl, value);
        }

        public Result Raise(string strEvent, params object[] args)
        {
            VisualApplet applet = Current;
            return applet.Run(() => applet.Invoke(strEvent, args), true);
        }

        /// <summary>Raises an event as sent by the given control.</summary>
        public Result RaiseFrom(string strSource, string strEvent, params object[] args)
        {
            Current.VContext.SourceID = strSource;
            return Raise(strEvent, args);
        }

        /// <summary>Saves the posted rows of a grid: AddGridRows, then UpdateGridRows.</summary>
        public Result SaveGrid(string strGrid)
        {
            VisualApplet applet = Current;
            return applet.Run(() => applet.SaveGrid(Grid(strGrid)), true);
        }

        /// <summary>Hands a contained applet a new key: LoadPrimaryComponent.</summary>
        public Result LoadKey(object key)
        {
            return ((ContainedVisualApplet)Current).LoadKey(key);
        }

        public object Value(string strControl)
        {
            return Current.VContext.ControlValues[strControl];
        }

        public GridState Grid(string strGrid)
        {
            return (GridState)Value(strGrid);
        }
    }

    /// <summary>Renders a page of a web root through ASP.NET in this process.</summary>
    public class PageHost : MarshalByRefObject
    {
        /// <summary>The web root's bin folder must hold this assembly and the page's.</summary>
        public static PageHost Create(string strWebRoot)
        {
            return (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", Path.GetFullPath(strWebRoot));
        }

        public string Render(string strPage)
        {
            StringWriter writer = new StringWriter();
            System.Web.HttpRuntime.ProcessRequest(new SimpleWorkerRequest(strPage, "", writer));
            return writer.ToString();
        }
    }
}
