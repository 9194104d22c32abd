// Stand-in for DevExpress' ASPxGridView (no DevExpress package is served): a plain HTML table with ordinary
// postbacks that binds its DataSourceID on each request, edits a row in a form above the table, shows one
// detail row at a time and filters its rows by the queries that HeaderFilterFillItems offers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;

namespace DevExpress.Web.Data
{
    /// <summary>
    /// Derives from plain EventArgs in this stub, so the inserting and updating args have no
    /// Cancel, unlike DevExpress, where they derive from CancelEventArgs; a handler here cannot
    /// stop Update from calling the data source's Insert or Update.
    /// </summary>
    public class ASPxDataBaseUpdatingEventArgs : EventArgs
    {
        public OrderedDictionary NewValues = new OrderedDictionary();
    }

    public class ASPxDataInitNewRowEventArgs : ASPxDataBaseUpdatingEventArgs { }

    public class ASPxDataInsertingEventArgs : ASPxDataBaseUpdatingEventArgs { }

    public class ASPxDataUpdatingEventArgs : ASPxDataBaseUpdatingEventArgs { }

    public class ASPxDataValidationEventArgs : ASPxDataBaseUpdatingEventArgs
    {
        public Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> Errors = new Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string>();
        public string RowError;
    }

    /// <summary>
    /// Carries no key and no Cancel in this stub, unlike DevExpress, whose args give the editing
    /// row's key and let a handler cancel the edit.
    /// </summary>
    public class ASPxStartRowEditingEventArgs : EventArgs { }
}

namespace DevExpress.Web.ASPxGridView
{
    /// <summary>
    /// Only Data exists in this stub; DevExpress also names group, detail, edit-form and other row
    /// types, and this grid raises HtmlRowCreated for data rows only.
    /// </summary>
    public enum GridViewRowType { Data }

    public class GridViewColumn
    {
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class GridViewColumnEditFormSettings
    {
        public DefaultBoolean Visible { get; set; } = DefaultBoolean.Default;
    }

    public class GridViewDataColumnSettings
    {
        public DefaultBoolean AllowHeaderFilter { get; set; } = DefaultBoolean.Default;
    }

    [ParseChildren(true)]
    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }
        public GridViewColumnEditFormSettings EditFormSettings { get; } = new GridViewColumnEditFormSettings();
        public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer), BindingDirection.TwoWay)]
        public ITemplate EditItemTemplate { get; set; }
    }

    public class GridViewColumnCollection : List<GridViewColumn>
    {
        public GridViewColumn this[string fieldName]
        {
            get { return this.OfType<GridViewDataColumn>().FirstOrDefault(c => c.FieldName == fieldName); }
        }
    }

    public class GridViewTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        public object DataItem { get; set; }
        public int DataItemIndex { get; set; }
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    public class ASPxGridViewDetailRows
    {
        readonly ASPxGridView grid;

        internal ASPxGridViewDetailRows(ASPxGridView grid) { this.grid = grid; }

        public void CollapseAllRows() { grid.CollapseDetailRow(); }
    }

    public class ASPxGridViewEditorEventArgs : EventArgs
    {
        public GridViewDataColumn Column;
        public ASPxTextBox Editor;
    }

    public class ASPxGridViewDetailRowEventArgs : EventArgs
    {
        public int VisibleIndex;
    }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        public GridViewDataColumn DataColumn;
        public int VisibleIndex;
        public object CellValue;
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        public GridViewRowType RowType;
        public TableRow Row;
    }

    /// <summary>
    /// Carries nothing in this stub, unlike DevExpress, whose args name the button type and visible
    /// index and let a handler hide the button; here the event fires once per data row with nothing
    /// to act on.
    /// </summary>
    public class ASPxGridViewCommandButtonEventArgs : EventArgs { }

    public class ASPxGridViewHeaderFilterEventArgs : EventArgs
    {
        public GridViewDataColumn Column;
        public List<KeyValuePair<string, string>> Values = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// The value argument is dropped in this stub, unlike DevExpress, which keeps it with the
        /// display text and query; only the query is used, as a DataView RowFilter clause, and a
        /// choice is posted back by its position in Values, so handlers must add the same items in
        /// the same order on every request.
        /// </summary>
        public void AddValue(string displayText, string value, string query)
        {
            Values.Add(new KeyValuePair<string, string>(displayText, query));
        }
    }

    public class ASPxGridView : WebControl, INamingContainer, IPostBackEventHandler
    {
        DataView rows;
        Control edit;
        Table table;
        GridViewTemplateContainer detail;
        Dictionary<GridViewColumn, string> errors = new Dictionary<GridViewColumn, string>();
        string rowError;

        public event EventHandler<ASPxGridViewEditorEventArgs> CellEditorInitialize;
        public event EventHandler<ASPxDataInitNewRowEventArgs> InitNewRow;
        public event EventHandler<ASPxDataInsertingEventArgs> RowInserting;
        public event EventHandler<ASPxDataUpdatingEventArgs> RowUpdating;
        public event EventHandler<ASPxDataValidationEventArgs> RowValidating;
        public event EventHandler<ASPxStartRowEditingEventArgs> StartRowEditing;
        public event EventHandler<ASPxGridViewDetailRowEventArgs> DetailRowExpandedChanged;
        public event EventHandler<ASPxGridViewTableDataCellEventArgs> HtmlDataCellPrepared;
        public event EventHandler<ASPxGridViewTableRowEventArgs> HtmlRowCreated;
        public event EventHandler<ASPxGridViewCommandButtonEventArgs> CommandButtonInitialize;
        public event EventHandler<ASPxGridViewHeaderFilterEventArgs> HeaderFilterFillItems;

        public string DataSourceID { get; set; }
        public string KeyFieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DetailRowTemplate { get; set; }

        public ASPxGridViewDetailRows DetailRows { get { return new ASPxGridViewDetailRows(this); } }

        public bool IsNewRowEditing { get { return (string)ViewState["Mode"] == "New"; } }

        public int FocusedRowIndex { get; set; } = -1;

        public int EditingRowVisibleIndex { get { return (string)ViewState["Mode"] == "Edit" ? (int)ViewState["EditingRow"] : -1; } }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        DataSourceView View { get { return ((IDataSource)NamingContainer.FindControl(DataSourceID)).GetView(""); } }

        DataView Rows
        {
            get
            {
                if (rows == null)
                {
                    View.Select(DataSourceSelectArguments.Empty, data => rows = (DataView)data);
                    rows.RowFilter = string.Join(" and ", Columns.OfType<GridViewDataColumn>()
                        .Select(c => ViewState["Filter" + c.FieldName] as string).Where(query => query != null));
                }
                return rows;
            }
        }

        public object GetRowValues(int visibleIndex, string fieldName)
        {
            return Rows[visibleIndex][fieldName];
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
        {
            return FindTemplateControl("R" + visibleIndex + "C" + Columns.IndexOf(column), id);
        }

        public Control FindEditRowCellTemplateControl(GridViewDataColumn column, string id)
        {
            return FindTemplateControl("E" + Columns.IndexOf(column), id);
        }

        Control FindTemplateControl(string containerId, string id)
        {
            Control container = FindControl(containerId);
            return container == null ? null : container.FindControl(id);
        }

        internal void CollapseDetailRow()
        {
            if (detail != null) detail.Parent.Controls.Remove(detail);
            detail = null;
        }

        protected override void CreateChildControls()
        {
            Controls.Add(edit = new Control());
            if (ViewState["Mode"] != null) CreateEditForm();
        }

        GridViewDataColumn EditColumn(Control editor)
        {
            return (GridViewDataColumn)Columns[int.Parse(editor.ID.Substring(1))];
        }

        void CreateEditForm()
        {
            edit.Controls.Clear();
            foreach (GridViewDataColumn column in Columns.OfType<GridViewDataColumn>())
            {
                DefaultBoolean visible = column.EditFormSettings.Visible;
                if (visible == DefaultBoolean.False || visible == DefaultBoolean.Default && !column.Visible) continue;
                Control editor = new ASPxTextBox();
                if (column.EditItemTemplate != null)
                    column.EditItemTemplate.InstantiateIn(editor = new GridViewTemplateContainer());
                else
                    CellEditorInitialize?.Invoke(this, new ASPxGridViewEditorEventArgs { Column = column, Editor = (ASPxTextBox)editor });
                editor.ID = "E" + Columns.IndexOf(column);
                edit.Controls.Add(editor);
            }
        }

        void BindEditForm(DataRowView item)
        {
            foreach (Control editor in edit.Controls)
            {
                GridViewTemplateContainer container = editor as GridViewTemplateContainer;
                if (container == null)
                    ((TextBox)editor).Text = Convert.ToString(item[EditColumn(editor).FieldName]);
                else
                {
                    container.DataItem = item;
                    container.DataBind();
                }
            }
        }

        DataRowView NewRow(IDictionary values)
        {
            DataTable table = Rows.Table.Clone();
            DataRow row = table.Rows.Add();
            foreach (DictionaryEntry value in values)
                if (table.Columns.Contains((string)value.Key)) row[(string)value.Key] = value.Value ?? DBNull.Value;
            return table.DefaultView[0];
        }

        OrderedDictionary EditValues()
        {
            OrderedDictionary values = new OrderedDictionary();
            foreach (Control editor in edit.Controls)
            {
                GridViewDataColumn column = EditColumn(editor);
                IBindableTemplate template = column.EditItemTemplate as IBindableTemplate;
                if (template != null)
                    foreach (DictionaryEntry value in template.ExtractValues(editor)) values[value.Key] = value.Value;
                else if (editor is TextBox)
                    values[column.FieldName] = ((TextBox)editor).Text;
            }
            return values;
        }

        void CloseEditForm()
        {
            ViewState["Mode"] = null;
            edit.Controls.Clear();
        }

        void Update()
        {
            ASPxDataValidationEventArgs validation = new ASPxDataValidationEventArgs { NewValues = EditValues() };
            RowValidating?.Invoke(this, validation);
            if (validation.Errors.Count > 0 || !string.IsNullOrEmpty(validation.RowError))
            {
                errors = validation.Errors;
                rowError = validation.RowError;
                return;
            }
            DataSourceViewOperationCallback rethrow = (affected, error) => error == null;
            if (IsNewRowEditing)
            {
                ASPxDataInsertingEventArgs inserting = new ASPxDataInsertingEventArgs { NewValues = validation.NewValues };
                RowInserting?.Invoke(this, inserting);
                View.Insert(inserting.NewValues, rethrow);
            }
            else
            {
                ASPxDataUpdatingEventArgs updating = new ASPxDataUpdatingEventArgs { NewValues = validation.NewValues };
                RowUpdating?.Invoke(this, updating);
                View.Update(new OrderedDictionary { { KeyFieldName, ViewState["Key"] } }, updating.NewValues, null, rethrow);
            }
            CloseEditForm();
        }

        ASPxGridViewHeaderFilterEventArgs FillHeaderFilter(GridViewDataColumn column)
        {
            ASPxGridViewHeaderFilterEventArgs fill = new ASPxGridViewHeaderFilterEventArgs { Column = column };
            HeaderFilterFillItems?.Invoke(this, fill);
            return fill;
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            EnsureChildControls();
            string[] args = eventArgument.Split('|');
            int index = args.Length == 2 ? int.Parse(args[1]) : -1;
            switch (args[0])
            {
                case "New":
                    ViewState["Mode"] = "New";
                    CreateEditForm();
                    ASPxDataInitNewRowEventArgs init = new ASPxDataInitNewRowEventArgs();
                    BindEditForm(NewRow(init.NewValues));
                    InitNewRow?.Invoke(this, init);
                    BindEditForm(NewRow(init.NewValues));
                    break;
                case "Edit":
                    StartRowEditing?.Invoke(this, new ASPxStartRowEditingEventArgs());
                    ViewState["Mode"] = "Edit";
                    ViewState["Key"] = Rows[index][KeyFieldName];
                    FocusedRowIndex = index;
                    ViewState["EditingRow"] = index;
                    CreateEditForm();
                    BindEditForm(Rows[index]);
                    break;
                case "Update":
                    Update();
                    break;
                case "Cancel":
                    CloseEditForm();
                    break;
                case "Expand":
                    CollapseDetailRow();
                    detail = new GridViewTemplateContainer { ID = "D", DataItem = Rows[index], DataItemIndex = index };
                    DetailRowTemplate.InstantiateIn(detail);
                    Controls.Add(detail);
                    detail.DataBind();
                    DetailRowExpandedChanged?.Invoke(this, new ASPxGridViewDetailRowEventArgs { VisibleIndex = index });
                    break;
                case "Filter":
                    int chosen;
                    GridViewDataColumn column = (GridViewDataColumn)Columns[args[1]];
                    ViewState["Filter" + args[1]] = int.TryParse(args[2], out chosen) ? FillHeaderFilter(column).Values[chosen].Value : null;
                    ViewState["Chosen" + args[1]] = args[2];
                    break;
            }
        }

        string Link(string eventArgument, string text)
        {
            return string.Format("<a href=\"{0}\">{1}</a> ", Page.ClientScript.GetPostBackClientHyperlink(this, eventArgument), text);
        }

        string HeaderFilter(GridViewDataColumn column)
        {
            if (column.Settings.AllowHeaderFilter != DefaultBoolean.True) return "";
            StringBuilder html = new StringBuilder(string.Format(
                "<br /><select onchange=\"__doPostBack('{0}','Filter|{1}|'+this.value)\"><option value=\"\">(全部)</option>", UniqueID, column.FieldName));
            List<KeyValuePair<string, string>> values = FillHeaderFilter(column).Values;
            for (int i = 0; i < values.Count; i++)
                html.AppendFormat("<option value=\"{0}\"{1}>{2}</option>", i,
                    i.ToString() == ViewState["Chosen" + column.FieldName] as string ? " selected=\"selected\"" : "", HttpUtility.HtmlEncode(values[i].Key));
            return html + "</select>";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            rows = null;
            if (table != null) Controls.Remove(table);
            Controls.Add(table = new Table { GridLines = GridLines.Both, CellPadding = 4, EnableViewState = false });
            List<GridViewDataColumn> columns = Columns.OfType<GridViewDataColumn>().Where(c => c.Visible).ToList();
            TableRow header = new TableRow();
            table.Rows.Add(header);
            header.Cells.Add(new TableHeaderCell { Text = Link("New", "新增") });
            foreach (GridViewDataColumn column in columns)
                header.Cells.Add(new TableHeaderCell { Text = (column.Caption ?? column.FieldName) + HeaderFilter(column) });
            for (int i = 0; i < Rows.Count; i++)
            {
                bool expanded = detail != null && detail.DataItemIndex == i;
                TableRow row = new TableRow();
                table.Rows.Add(row);
                row.Cells.Add(new TableCell { Text = Link(expanded ? "" : "Expand|" + i, expanded ? "－" : "＋") + Link("Edit|" + i, "編輯") });
                foreach (GridViewDataColumn column in columns)
                {
                    TableCell cell = new TableCell();
                    row.Cells.Add(cell);
                    if (column.DataItemTemplate == null)
                        cell.Text = HttpUtility.HtmlEncode(Convert.ToString(Rows[i][column.FieldName]));
                    else
                    {
                        GridViewTemplateContainer container = new GridViewTemplateContainer { ID = "R" + i + "C" + Columns.IndexOf(column), DataItem = Rows[i], DataItemIndex = i };
                        column.DataItemTemplate.InstantiateIn(container);
                        cell.Controls.Add(container);
                        container.DataBind();
                    }
                }
                HtmlRowCreated?.Invoke(this, new ASPxGridViewTableRowEventArgs { RowType = GridViewRowType.Data, Row = row });
                foreach (GridViewDataColumn column in columns)
                    HtmlDataCellPrepared?.Invoke(this, new ASPxGridViewTableDataCellEventArgs { DataColumn = column, VisibleIndex = i, CellValue = Rows[i][column.FieldName] });
                CommandButtonInitialize?.Invoke(this, new ASPxGridViewCommandButtonEventArgs());
                if (expanded)
                {
                    TableCell cell = new TableCell { ColumnSpan = columns.Count + 1 };
                    table.Rows.Add(new TableRow { Cells = { cell } });
                    Controls.Remove(detail);
                    cell.Controls.Add(detail);
                }
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (ViewState["Mode"] != null)
            {
                writer.Write("<table><tr><td colspan=\"3\" style=\"color:red\">{0}</td></tr>", HttpUtility.HtmlEncode(rowError));
                foreach (Control editor in edit.Controls)
                {
                    GridViewDataColumn column = EditColumn(editor);
                    string error;
                    errors.TryGetValue(column, out error);
                    writer.Write("<tr><td>{0}</td><td>", column.Caption ?? column.FieldName);
                    editor.RenderControl(writer);
                    writer.Write("</td><td style=\"color:red\">{0}</td></tr>", HttpUtility.HtmlEncode(error));
                }
                writer.Write("<tr><td colspan=\"3\">{0}{1}</td></tr></table>", Link("Update", "更新"), Link("Cancel", "取消"));
            }
            table.RenderControl(writer);
        }
    }
}
