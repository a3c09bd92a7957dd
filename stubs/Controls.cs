// Stand-in for the Welririx framework (Welririx.UI.Web.Controls): the page, the controls that the
// views declare (each derived from the matching System.Web control so that ASP.NET renders the same
// markup), grid and tree states and the commands sent back to the client.
// Not the maker's code; written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web.Controls
{
    #region Page and controls

    /// <summary>The page of an applet; it keeps the commands sent back, in order.</summary>
    public class Page : System.Web.UI.Page
    {
        internal List<Command> Commands = new List<Command>();

        public Result AddCommand(Command cmd)
        {
            Commands.Add(cmd);
            return Result.Success;
        }
    }

    public class EditBox : System.Web.UI.WebControls.TextBox { }

    public class HTMLComments : System.Web.UI.WebControls.TextBox { }

    public class CheckBox : System.Web.UI.WebControls.CheckBox { }

    public class Label : System.Web.UI.WebControls.Label { }

    public class NavigationBar : System.Web.UI.WebControls.WebControl { }

    public class GroupBox : System.Web.UI.WebControls.Panel { }

    public class TextTemplate : System.Web.UI.WebControls.Literal { }

    public class UserControlContainer : System.Web.UI.WebControls.Panel { }

    public class Tree : System.Web.UI.WebControls.WebControl { }

    public class WebControl : System.Web.UI.WebControls.WebControl { }

    public class GridColumn : WebControl
    {
        public string Bind { get; set; }
        public bool HideAlways { get; set; }
    }

    /// <summary>A grid: its columns come from the view, its rows live in its state.</summary>
    public class Grid : System.Web.UI.WebControls.WebControl
    {
        public List<GridColumn> Columns = new List<GridColumn>();
        public GridState State { get; internal set; }

        public Result AddData(DataTable dt)
        {
            return State.AddData(dt);
        }
    }

    #endregion

    #region Grid and tree state

    /// <summary>
    /// The state of a grid between client and applet: its rows, the rows the client added or
    /// updated, the keys it deleted or selected, and the rights it grants.
    /// </summary>
    public class GridState
    {
        private readonly Grid m_grid;
        private readonly Func<IReadOnlyComponent> m_source;
        private readonly ArrayList m_selectedKeys = new ArrayList();

        public GridState(Grid grid, Func<IReadOnlyComponent> source)
        {
            m_grid = grid;
            m_source = source;
            grid.State = this;
            Rows = new GridRowCollection();
            AddedRows = new GridRowCollection();
            UpdatedRows = new GridRowCollection();
            DeletedKeys = new ArrayList();
        }

        public string ID { get { return m_grid.ID; } }
        public bool CanAdd { get; set; }
        public bool CanEdit { get; set; }
        public bool CanDelete { get; set; }
        public GridRowCollection Rows { get; private set; }
        public GridRowCollection AddedRows { get; private set; }
        public GridRowCollection UpdatedRows { get; private set; }
        public ArrayList DeletedKeys { get; private set; }

        public GridRowCollection SelectedRows
        {
            get
            {
                GridRowCollection rows = new GridRowCollection();
                rows.AddRange(Rows.Where(r => m_selectedKeys.Contains(r.Key)));
                return rows;
            }
        }

        public object SelectedKey { get { return m_selectedKeys.Count > 0 ? m_selectedKeys[0] : null; } }

        private string KeyField { get { return m_grid.Attributes["KeyField"]; } }

        private GridRow NewRow(object key, Func<GridColumn, object> value)
        {
            GridRow row = new GridRow(key, KeyField);
            foreach (GridColumn col in m_grid.Columns)
                row.Cells.Add(new GridCell(col, value(col)));
            return row;
        }

        /// <summary>Reloads the rows from the component the grid is bound to.</summary>
        public Result Refresh(bool bReload)
        {
            IEnumerable items = m_source == null ? null : m_source() as IEnumerable;
            if (items == null) return Result.Success;
            Rows.Clear();
            foreach (BusinessComponent item in items)
                Rows.Add(NewRow(KeyField == null ? Rows.Count : item.GetProperty(KeyField), col => col.Bind == null ? null : item.GetProperty(col.Bind)));
            return Result.Success;
        }

        /// <summary>Shows the rows of a table whose columns are named like the grid's columns.</summary>
        public Result AddData(DataTable dt)
        {
            Rows.Clear();
            foreach (DataRow dr in dt.Rows)
                Rows.Add(NewRow(Rows.Count, col => dt.Columns.Contains(col.ID) ? dr[col.ID] : null));
            return Result.Success;
        }

        #region Posted by the client

        /// <summary>A row the client added, with a cell for each of the view's columns.</summary>
        public GridRow PostAdded(IDictionary values)
        {
            GridRow row = NewRow(null, col => values.Contains(col.ID) ? values[col.ID] : "");
            AddedRows.Add(row);
            return row;
        }

        /// <summary>A row the client changed: the shown row with the changed cells.</summary>
        public GridRow PostUpdated(object key, IDictionary values)
        {
            GridRow shown = Rows.FirstOrDefault(r => Equals(r.Key, key));
            GridRow row = NewRow(key, col => values.Contains(col.ID) ? values[col.ID] : shown == null ? "" : shown.Cells[col.ID].Value);
            UpdatedRows.Add(row);
            return row;
        }

        public void PostDeleted(object key)
        {
            DeletedKeys.Add(key);
        }

        public void PostSelected(params object[] keys)
        {
            m_selectedKeys.Clear();
            m_selectedKeys.AddRange(keys);
        }

        internal void EndRequest()
        {
            AddedRows.Clear();
            UpdatedRows.Clear();
            DeletedKeys.Clear();
        }

        #endregion

        public class GridCell
        {
            public GridCell(GridColumn column, object value)
            {
                Column = column;
                Value = value;
            }

            public GridColumn Column { get; private set; }
            public object Value { get; set; }
        }

        public class GridCellCollection : List<GridCell>
        {
            internal string KeyField;
            internal object Key;

            public GridCell this[string strColumnId]
            {
                get { return this.FirstOrDefault(c => c.Column.ID == strColumnId); }
            }

            /// <summary>The cell bound to a property, or the row's key.</summary>
            public GridCell GetByInternalColumnID(string strName)
            {
                GridCell cell = this.FirstOrDefault(c => c.Column.Bind == strName);
                if (cell == null && strName == KeyField)
                    cell = new GridCell(new GridColumn { ID = strName, Bind = strName }, Key);
                return cell;
            }
        }

        public class GridRow
        {
            public GridRow(object key, string strKeyField)
            {
                Key = key;
                Cells = new GridCellCollection { KeyField = strKeyField, Key = key };
            }

            public object Key { get; private set; }
            public GridCellCollection Cells { get; private set; }
        }

        public class GridRowCollection : List<GridRow>
        {
        }
    }

    /// <summary>The tree node that the client acted on.</summary>
    public class TreeSelectionState
    {
        public TreeSelectionState(string strActionNodeId)
        {
            ActionNodeId = strActionNodeId;
        }

        public string ActionNodeId { get; private set; }

        public override string ToString()
        {
            return "node " + ActionNodeId;
        }
    }

    public class TreeNodeWeb
    {
        public TreeNodeWeb(string strId, string strText)
        {
            Id = strId;
            Text = strText;
        }

        public string Id { get; private set; }
        public string Text { get; private set; }
        public string IconUrl { get; set; }
    }

    public class MenuCommand
    {
        public MenuCommand(string strText, string strRule)
        {
            Text = strText;
            Rule = strRule;
        }

        public string Text { get; private set; }
        public string Rule { get; private set; }
        public int ViewAccessId { get; set; }

        public override string ToString()
        {
            return Text + " -> " + Rule;
        }
    }

    public class MenuCommandCollection : List<MenuCommand>
    {
    }

    #endregion

    #region Commands

    /// <summary>One command sent back to the client: its name and arguments.</summary>
    public class Command
    {
        public Command(string strName, params object[] args)
        {
            Name = strName;
            Args = args;
        }

        public string Name { get; private set; }
        public object[] Args { get; private set; }

        public override string ToString()
        {
            return Name + "(" + string.Join(", ", Args.Select(a => a is IEnumerable && !(a is string)
                ? "[" + string.Join(", ", ((IEnumerable)a).Cast<object>()) + "]" : Convert.ToString(a))) + ")";
        }
    }

    public class CmdSwapView : Command
    {
        public CmdSwapView(string strContainer, string strUrl) : base("SwapView", strContainer, strUrl) { }
    }

    public class CmdAddTreeNode : Command
    {
        public CmdAddTreeNode(string strTree, string strParent, string strId, string strText, string strIcon)
            : base("AddTreeNode", strTree, strParent, strId, strText, strIcon) { }

        public CmdAddTreeNode(string strTree, string strParent, TreeNodeWeb node, bool bLeaf)
            : base("AddTreeNode", strTree, strParent, node.Id, node.Text, node.IconUrl) { }
    }

    public class CmdResetNode : Command
    {
        public CmdResetNode(string strTree, string strNode) : base("ResetNode", strTree, strNode) { }
    }

    public class CmdNoMoreTreeNodes : Command
    {
        public CmdNoMoreTreeNodes(string strTree, string strNode) : base("NoMoreTreeNodes", strTree, strNode) { }
    }

    public class CmdAddTreeContextMenuCommands : Command
    {
        public CmdAddTreeContextMenuCommands(string strTree, string strNode, bool bReplace, MenuCommandCollection commands)
            : base("AddTreeContextMenuCommands", strTree, strNode, commands) { }
    }

    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxType { Information, esError }

        public CmdShowMessageBox(string strMessage, MessageBoxType type) : base("MessageBox", strMessage, type) { }
    }

    public class CmdSetValidationMsg : Command
    {
        public CmdSetValidationMsg(string strControl, string strMessage) : base("ValidationMsg", strControl, strMessage) { }
    }

    public class CmdSelectMultipleGridRows : Command
    {
        public CmdSelectMultipleGridRows(string strGrid, ArrayList keys, bool bAppend) : base("SelectGridRows", strGrid, keys) { }
    }

    #endregion
}
