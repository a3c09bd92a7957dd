// Stand-in for the Welririx framework (Welririx.UI.Web): applets, their life cycle, views read from
// the web root, control values and bindings, child applets and parent delegates.
// Not the maker's code; written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using WebControl = System.Web.UI.WebControls.WebControl;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] args);
}

namespace Welririx.UI.Web
{
    #region Page items and delegates

    /// <summary>Names the component whose properties a page's bound controls show.</summary>
    public class BusObjPageItem
    {
        public BusObjPageItem(string strPage, string strMoniker, string strId)
        {
            Page = strPage;
            Moniker = strMoniker;
            ID = strId;
        }

        public string Page { get; private set; }
        public string Moniker { get; private set; }
        public string ID { get; private set; }
    }

    public class BusObjPageCollection : List<BusObjPageItem>
    {
    }

    /// <summary>What a host gives a contained applet of itself: its id, properties and handlers.</summary>
    public class AppletDelegate
    {
        public AppletDelegate(string strAppletId)
        {
            AppletID = strAppletId;
            Properties = new Hashtable();
            Handlers = new Dictionary<string, EventDelegate>();
            Calls = new List<string>();
        }

        public string AppletID { get; private set; }
        public Hashtable Properties { get; private set; }
        public Dictionary<string, EventDelegate> Handlers { get; private set; }
        /// <summary>The handler names that the applet called, in order.</summary>
        public List<string> Calls { get; private set; }
    }

    #endregion

    /// <summary>
    /// An applet: its components, state, pages and the commands it sends back. Each request runs
    /// RetrieveStateSettings, the posted bindings, the event, then loads the views the event opened,
    /// runs InitialLoad when one is a page, fills the bound controls, and ends with SaveStateSettings.
    /// </summary>
    public abstract class VisualApplet
    {
        private class View
        {
            public string Slot;
            public string Url;
            public List<System.Web.UI.Control> Controls = new List<System.Web.UI.Control>();
        }

        private readonly List<View> m_views = new List<View>();
        private readonly List<View> m_pending = new List<View>();
        private readonly HashSet<string> m_posted = new HashSet<string>();
        private bool m_bInvalid;
        private EventDelegate m_callback;
        private VisualApplet m_parent;
        private object[] m_closeValues;

        protected VisualApplet()
        {
            CompList = new ComponentList();
        }

        #region Members the applets use

        public ComponentList CompList { get; private set; }
        public User CurrentUser { get; private set; }
        public Context VContext { get; private set; }
        public Controls.Page Page { get; private set; }
        public bool IsClean { get; set; }
        public bool IsClosed { get; private set; }
        internal AppletHost Host { get; private set; }

        protected virtual string PageUrl { get { return null; } }

        protected string PagePath { get { return ""; } }

        protected virtual Result SetDefaultValues() { return Result.Success; }
        public virtual Result InitView() { return SetViewPage(PageUrl); }
        public virtual Result InitView(object oInputObject) { return InitView(); }
        protected virtual Result InitialLoad() { return Result.Success; }
        protected virtual Result RetrieveStateSettings() { return Result.Success; }
        protected virtual void SaveStateSettings(bool bFinal) { }
        protected virtual void CleanUpStateSettings() { }
        public virtual Result OnValidate() { return Result.Success; }
        protected virtual Result AddGridRows(GridState grid) { return Result.Success; }
        protected virtual Result UpdateGridRows(GridState grid) { return Result.Success; }

        public virtual Result GetMainBusObjPageCollection(out BusObjPageCollection busObjColl)
        {
            busObjColl = new BusObjPageCollection();
            return Result.Success;
        }

        public IReadOnlyComponent NewComponent(string strMoniker)
        {
            return ServerApplication.NewComponent(strMoniker, CurrentUser);
        }

        public IReadOnlyComponent NewComponent(string strMoniker, User user)
        {
            return ServerApplication.NewComponent(strMoniker, user);
        }

        public void SaveStateValue(string strName, object value) { VContext.StateValues[strName] = value; }
        public object GetStateValue(string strName) { return VContext.StateValues[strName]; }
        public void ClearStateValue(string strName) { VContext.StateValues.Remove(strName); }

        public object GetControlValue(string strName)
        {
            return strName == null ? null : VContext.ControlValues[strName];
        }

        public object GetControlValueContaining(string strPart)
        {
            string strKey = VContext.ControlValues.Keys.Cast<string>().FirstOrDefault(k => k.Contains(strPart));
            return strKey == null ? null : VContext.ControlValues[strKey];
        }

        public Result SetControlValue(string strName, object value)
        {
            VContext.ControlValues[strName] = value;
            return Page.AddCommand(new Command("SetControlValue", strName, value));
        }

        public Result SetControlAttribute(string strName, string strAttribute, object value)
        {
            System.Web.UI.Control control = FindControl(strName);
            PropertyInfo prop = control == null ? null : control.GetType().GetProperty(strAttribute);
            if (prop != null) prop.SetValue(control, value, null);
            return Page.AddCommand(new Command("SetControlAttribute", strName, strAttribute, value));
        }

        public Result ShowControl(string strName, bool bVisible)
        {
            System.Web.UI.Control control = FindControl(strName);
            if (control != null) control.Visible = bVisible;
            return Page.AddCommand(new Command("ShowControl", strName, bVisible));
        }

        /// <summary>A control of the open views, or null.</summary>
        public System.Web.UI.Control FindControl(string strId)
        {
            return m_views.SelectMany(v => v.Controls).FirstOrDefault(c => strId != null && c.ID == strId);
        }

        /// <summary>The name of a control in the control values; null when it is not on the page.</summary>
        public string GetDecoratedName(string strId)
        {
            return FindControl(strId) == null ? null : strId;
        }

        public Result SetViewPage(string strUrl)
        {
            OpenView("main", strUrl);
            return Page.AddCommand(new Command("SetView", strUrl));
        }

        public Result OpenModalWindow(string strUrl, int nWidth, int nHeight, string strTitle)
        {
            OpenView("modal", strUrl);
            return Page.AddCommand(new Command("OpenModalWindow", strUrl, strTitle));
        }

        public Result SwapView(string strContainer, string strUrl, out CmdSwapView cmd)
        {
            cmd = new CmdSwapView(strContainer, strUrl);
            OpenView(strContainer, strUrl);
            return Page.AddCommand(cmd);
        }

        /// <summary>
        /// Closes the modal page; a method name as first value is then run on the applet. A child
        /// applet ends when the request is done and hands the values to its parent's callback.
        /// </summary>
        public virtual Result CloseModalView(params object[] values)
        {
            Page.AddCommand(new Command("CloseModalView", values));
            if (m_callback != null)
            {
                m_closeValues = values;
                return Result.Success;
            }
            View modal = m_views.FirstOrDefault(v => v.Slot == "modal");
            if (modal != null) RemoveView(modal);
            if (values.Length > 0 && values[0] is string)
                return (Result)GetType().GetMethod((string)values[0]).Invoke(this, null);
            return Result.Success;
        }

        public Result CloseView()
        {
            Page.AddCommand(new Command("CloseView"));
            Close();
            return Result.Success;
        }

        public Result OpenMessageBox(string strMessage)
        {
            return OpenMessageBox(strMessage, CmdShowMessageBox.MessageBoxType.Information);
        }

        public Result OpenMessageBox(string strMessage, CmdShowMessageBox.MessageBoxType type)
        {
            return Page.AddCommand(new CmdShowMessageBox(strMessage, type));
        }

        public void OpenErrorBox(Exception e)
        {
            Page.AddCommand(new Command("ErrorBox", e.GetBaseException().Message));
        }

        public void OpenErrorBox(Result res)
        {
            Page.AddCommand(new Command("ErrorBox", res.Message));
        }

        public Result SetValidationMessage(string strControl, string strMessage)
        {
            return Page.AddCommand(new CmdSetValidationMsg(strControl, strMessage));
        }

        /// <summary>False when a posted value could not be set on its bound property.</summary>
        public bool ValidatePageControls()
        {
            return !m_bInvalid;
        }

        /// <summary>Creates the applet by its type name and starts it with the args.</summary>
        public Result CallChildApplet(string strTypeName, EventDelegate callback, object args = null)
        {
            Type type = ServerApplication.FindType(strTypeName);
            if (type == null)
                return new Result(this, 1, ResultSeverity.Error, "Applet " + strTypeName + " not found.");
            VisualApplet child = (VisualApplet)Activator.CreateInstance(type);
            child.m_parent = this;
            child.m_callback = callback;
            return Host.Start(child, () => args == null ? child.InitView() : child.InitView(args));
        }

        #endregion

        #region Request cycle

        internal void Attach(AppletHost host)
        {
            Host = host;
            CurrentUser = host.User;
            VContext = new Context(host.Session);
            Page = new Controls.Page { Commands = host.Commands };
        }

        internal Result Run(Func<Result> action, bool bRetrieve)
        {
            Result res = Result.Success;
            try
            {
                m_bInvalid = false;
                if (bRetrieve) res += RetrieveStateSettings();
                ApplyPosted();
                res += action();
                if (m_pending.Count > 0)
                {
                    List<View> views = m_pending.ToList();
                    m_pending.Clear();
                    views.ForEach(LoadView);
                    // A view swapped into a container is part of the page: only a page runs InitialLoad.
                    if (views.Any(v => v.Slot == "main" || v.Slot == "modal"))
                        res += InitialLoad();
                    views.ForEach(RenderView);
                }
                if (m_closeValues != null)
                {
                    // A child ends once its request is done and hands its values to the parent.
                    Close();
                    res += m_parent.Run(() => m_callback(m_closeValues), true);
                }
                if (!IsClosed) SaveStateSettings(false);
            }
            catch (TargetInvocationException e)
            {
                OpenErrorBox(e.InnerException);
                res += Result.FromException(this, e.InnerException);
            }
            catch (Exception e)
            {
                OpenErrorBox(e);
                res += Result.FromException(this, e);
            }
            foreach (GridState grid in VContext.ControlValues.Values.OfType<GridState>())
                grid.EndRequest();
            m_posted.Clear();
            return res;
        }

        internal Result Invoke(string strEvent, object[] args)
        {
            MethodInfo method = GetType().GetMethod(strEvent, BindingFlags.Public | BindingFlags.Instance);
            ParameterInfo[] parameters = method.GetParameters();
            bool bParams = parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]);
            object ret = method.Invoke(this, bParams ? new object[] { args } : args);
            return ret as Result ?? Result.Success;
        }

        internal Result SaveGrid(GridState grid)
        {
            Result res = Result.Success;
            if (grid.AddedRows.Count > 0) res += AddGridRows(grid);
            if (grid.UpdatedRows.Count > 0) res += UpdateGridRows(grid);
            return res;
        }

        internal Result Start(Func<Result> init)
        {
            return Run(() =>
            {
                Result res = SetDefaultValues();
                return res.IsSuccess ? res + init() : res;
            }, false);
        }

        internal void Post(string strName, object value)
        {
            VContext.ControlValues[strName] = value;
            m_posted.Add(strName);
        }

        private void Close()
        {
            CleanUpStateSettings();
            IsClosed = true;
            Host.Remove(this);
        }

        /// <summary>Posted values go to the property their control binds.</summary>
        private void ApplyPosted()
        {
            foreach (string strName in m_posted)
            {
                WebControl control = FindControl(strName) as WebControl;
                BusinessComponent component = control == null ? null : BoundComponent(control) as BusinessComponent;
                if (component == null || control.Attributes["Bind"] == null) continue;
                Result res = component.SetProperty(control.Attributes["Bind"], VContext.ControlValues[strName]);
                if (!res.IsSuccess)
                {
                    m_bInvalid = true;
                    SetValidationMessage(strName, res.Message);
                }
            }
        }

        private IReadOnlyComponent BoundComponent(WebControl control)
        {
            string strId = control.Attributes["Component"];
            return strId == null ? null : CompList.GetByID(strId);
        }

        #endregion

        #region Views

        private void OpenView(string strSlot, string strUrl)
        {
            foreach (View old in m_views.Where(v => v.Slot == strSlot || strSlot == "main").ToList())
                RemoveView(old);
            View view = new View { Slot = strSlot, Url = strUrl };
            m_views.Add(view);
            m_pending.Add(view);
        }

        private void RemoveView(View view)
        {
            foreach (System.Web.UI.Control control in view.Controls)
                VContext.ControlValues.Remove(control.ID);
            m_views.Remove(view);
            m_pending.Remove(view);
        }

        /// <summary>Creates the controls tagged runat="server" in the view, with their attributes.</summary>
        private void LoadView(View view)
        {
            string strText = File.ReadAllText(Path.Combine(Host.WebRoot, view.Url.TrimStart('/')));
            BusObjPageCollection pages;
            GetMainBusObjPageCollection(out pages);
            BusObjPageItem main = pages.FirstOrDefault(p => p.Page == Path.GetFileName(view.Url));
            Grid grid = null;
            foreach (Match tag in Regex.Matches(strText, @"<wx:(\w+)\b([^>]*?)(/?)>|</wx:Grid>"))
            {
                if (tag.Value == "</wx:Grid>") { grid = null; continue; }
                if (!tag.Groups[2].Value.Contains("runat=\"server\"")) continue;
                Type type = typeof(Controls.Page).Assembly.GetType("Welririx.UI.Web.Controls." + tag.Groups[1].Value, true);
                System.Web.UI.Control control = (System.Web.UI.Control)Activator.CreateInstance(type);
                foreach (Match attr in Regex.Matches(tag.Groups[2].Value, "(\\w+)=\"([^\"]*)\""))
                {
                    PropertyInfo prop = type.GetProperty(attr.Groups[1].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (prop != null && prop.CanWrite)
                        prop.SetValue(control, Converter.CastTo(attr.Groups[2].Value, prop.PropertyType), null);
                    else if (control is WebControl && attr.Groups[1].Value != "runat")
                        ((WebControl)control).Attributes[attr.Groups[1].Value] = attr.Groups[2].Value;
                }
                if (control is GridColumn) { grid.Columns.Add((GridColumn)control); continue; }
                if (control is WebControl && main != null && ((WebControl)control).Attributes["Component"] == null)
                    ((WebControl)control).Attributes["Component"] = main.ID;
                view.Controls.Add(control);
                if (control is Grid)
                {
                    Grid bound = (Grid)control;
                    VContext.ControlValues[control.ID] = new GridState(bound, () => BoundComponent(bound));
                    if (tag.Groups[3].Value != "/") grid = bound;
                }
                else if (control is Tree) VContext.ControlValues[control.ID] = new TreeSelectionState("Root");
                else if (control is System.Web.UI.WebControls.CheckBox) VContext.ControlValues[control.ID] = ((System.Web.UI.WebControls.CheckBox)control).Checked;
                else if (control is System.Web.UI.WebControls.TextBox) VContext.ControlValues[control.ID] = ((System.Web.UI.WebControls.TextBox)control).Text;
                else if (control is Label) VContext.ControlValues[control.ID] = ((Label)control).Text;
            }
        }

        /// <summary>Fills bound controls from their components and grids from their rows.</summary>
        private void RenderView(View view)
        {
            foreach (WebControl control in view.Controls.OfType<WebControl>())
            {
                if (control is Grid) { ((Grid)control).State.Refresh(true); continue; }
                BusinessComponent component = BoundComponent(control) as BusinessComponent;
                System.Web.UI.WebControls.TextBox box = control as System.Web.UI.WebControls.TextBox;
                if (component == null || box == null || control.Attributes["Bind"] == null) continue;
                box.Text = Converter.CastToString(component.GetProperty(control.Attributes["Bind"]));
                VContext.ControlValues[control.ID] = box.Text;
            }
        }

        #endregion
    }

    /// <summary>An applet started by another one; it ends by handing values to the caller's callback.</summary>
    public abstract class ChildVisualApplet : VisualApplet
    {
    }

    /// <summary>An applet shown inside a host applet, which hands it a delegate of itself and a key.</summary>
    public abstract class ContainedVisualApplet : VisualApplet
    {
        public object PrimaryKey { get; internal set; }
        public AppletDelegate ParentDelegate { get; internal set; }

        public virtual Result InitViewEx(object key, UserControlContainer ucc)
        {
            PrimaryKey = key;
            return SetViewPage(PageUrl);
        }

        protected virtual Result LoadPrimaryComponent() { return Result.Success; }

        internal Result LoadKey(object key)
        {
            PrimaryKey = key;
            return Run(LoadPrimaryComponent, true);
        }

        public object GetDelegateProperty(AppletDelegate parent, string strName)
        {
            return parent.Properties[strName];
        }

        public Result CallParentDelegate(string strName, params object[] args)
        {
            ParentDelegate.Calls.Add(strName);
            EventDelegate handler;
            return ParentDelegate.Handlers.TryGetValue(strName, out handler) ? handler(args) : Result.Success;
        }
    }
}
