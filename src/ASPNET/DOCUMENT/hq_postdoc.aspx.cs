/*
 * Lists posted documents in a DevExpress grid filtered by a creation-date range, and lets allowed
 * users add and edit them, each with a subject, a retention day count (MESGTIME), a level, a
 * store, a description and up to five attachment file names. Page_Load checks access, sets the
 * default range to the current month and writes the Where filters; btnQUERY_Click rewrites the
 * date filter. On insert and update, the text boxes in the FILES edit panel are packed into one
 * JSON object keyed tbFILES1 to tbFILES5, and BEG_DATE and END_DATE are derived from CREATE_DT
 * plus MESGTIME days. GetFiles, the detail-row handler and the FILES cell renderer read that JSON
 * back, and the upload button saves a file whose name the user then places in one of those boxes.
 */
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;
using DevExpress.Web.ASPxTabControl;
using DevExpress.Web.Data;
using DevExpress.Web.ASPxPopupControl;
using DevExpress.Web.ASPxPanel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using System.Linq;
using Newtonsoft.Json.Linq;
using DevExpress.Utils;
using System.Web.Configuration;

public partial class HQ_PostDoc : System.Web.UI.Page
{
    #region Form Designer
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit deBEGDT;
    protected DevExpress.Web.ASPxEditors.ASPxDateEdit deENDDT;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnQUERY;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnEXPORT;
    protected System.Web.UI.WebControls.Panel Panel3;
    protected DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1;
    protected DevExpress.Web.ASPxPanel.ASPxPanel ASPxPanel1;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox1;
    protected DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox2;
    protected System.Web.UI.WebControls.FileUpload FileUpload1;
    protected DevExpress.Web.ASPxEditors.ASPxButton btnFileUpload;
    protected System.Web.UI.UpdatePanel UpdatePanel2;
    protected DevExpress.Web.ASPxPanel.ASPxPanel ASPxPanel2;
    protected DevExpress.Web.ASPxPopupControl.ASPxPopupControl ASPxPopupControl1;
    protected System.Web.UI.WebControls.EntityDataSource edsPOS_POSTDOC;
    protected System.Web.UI.WebControls.EntityDataSource edsPOS_storedat;
    protected System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
    protected DevExpress.Web.ASPxTabControl.ASPxPageControl ASPxPageControl1;
    #endregion
    readonly int COSNT_SUCCEED = 0;
    readonly int COSNT_FAILURE = 1;
    #region showAlert
    /// <summary>
    /// Searches the whole page, starting from its root, using the recursive overload below, and
    /// returns null when no match exists.
    /// </summary>
    public T FindControl<T>(string id) where T : System.Web.UI.Control
    {
        return FindControl<T>(this.Page, id);
    }
    /// <summary>
    /// Depth-first search that returns the first control of type T whose ID matches, ignoring case.
    /// A control that is already of type T but has another ID is not searched into; only controls
    /// of other types are descended.
    /// </summary>
    public static T FindControl<T>(System.Web.UI.Control startingControl, string id) where T : System.Web.UI.Control
    {
        T found = default(T);

        int controlCount = startingControl.Controls.Count;
        if (controlCount > 0)
        {
            for (int i = 0; i < controlCount; i++)
            {
                System.Web.UI.Control activeControl = startingControl.Controls[i];
                if (activeControl is T)
                {
                    found = startingControl.Controls[i] as T;
                    // A type match with the wrong ID is cleared to null so that it cannot be
                    // returned if the loop ends without a later match.
                    if (string.Compare(id, found.ID, true) == 0)
                    {
                        break;
                    }
                    else
                    {
                        found = null;
                    }
                }
                else
                {
                    // Recursion ends either when a match is found in a child subtree, which stops
                    // this loop too, or when a control has no children.
                    found = FindControl<T>(activeControl, id);
                    if (found != null)
                    {
                        break;
                    }
                }
            }
        }
        return found;
    }
    /// <summary>
    /// The script is registered through ScriptManager, so the alert also runs after a partial
    /// postback. Because the key "ALERT" and type are fixed, a second call in the same request
    /// counts as a duplicate and does not add another alert.
    /// </summary>
    public void showAlert(string mesg)
    {
        System.Web.UI.ScriptManager.RegisterStartupScript(this, this.GetType(),
        "ALERT", "alert('" + mesg + "');", true);
    }
    /// <summary>
    /// Returns the file name stored under the key id ("tbFILES1" to "tbFILES5") in the FILES JSON
    /// of the grid's focused row. For example, with FILES = {"tbFILES1":"a.pdf","tbFILES2":""} and
    /// id "tbFILES1", the result is "a.pdf". It returns an empty string when the grid is not found,
    /// a new row is being edited, FILES is empty or not valid JSON, or id is none of the five keys.
    /// </summary>
    protected string GetFiles(string id)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        string FILES1 = string.Empty;
        string FILES2 = string.Empty;
        string FILES3 = string.Empty;
        string FILES4 = string.Empty;
        string FILES5 = string.Empty;
        string retVal = string.Empty;
        ASPxGridView gvFILES = FindControl<ASPxGridView>("ASPxGridView1");
        if (gvFILES != null)
        {
            // A new row has no stored FILES yet, so the focused row, which belongs to some other
            // record, must not be read.
            if (gvFILES.IsNewRowEditing)
            {
                retVal = "";
            }
            else
            {
                string fvFILE = string.Empty;
                fvFILE = mf.ISDBNULLT(gvFILES.GetRowValues(gvFILES.FocusedRowIndex, "FILES"));
                if (fvFILE.Length > 0)
                {
                    try
                    {
                        JObject json = JObject.Parse(fvFILE);
                        string[] jsonKey = json.Properties().Select(item => item.Name).ToArray();
                        // Keys and values are taken as two parallel arrays in property order, so
                        // index i pairs each key with its own value.
                        string[] jsonValue = json.Properties().Select(item => item.Value.ToString()).ToArray();
                        for (int i = 0; i < json.Count; i++)
                        {
                            string jsonKeyValue = jsonKey[i];
                            // Any double quotes left in the value text are removed before it is
                            // stored.
                            string jsonValueValue = jsonValue[i].Replace("\"", "");
                            if (jsonKeyValue.Equals("tbFILES1")) FILES1 = jsonValueValue;
                            if (jsonKeyValue.Equals("tbFILES2")) FILES2 = jsonValueValue;
                            if (jsonKeyValue.Equals("tbFILES3")) FILES3 = jsonValueValue;
                            if (jsonKeyValue.Equals("tbFILES4")) FILES4 = jsonValueValue;
                            // Keys other than the five known ones are ignored.
                            if (jsonKeyValue.Equals("tbFILES5")) FILES5 = jsonValueValue;
                        }
                    }
                    catch (Exception)
                    {
                        // Any parse failure clears all five, so a malformed FILES value behaves as
                        // if no attachments were stored.
                        FILES1 = string.Empty;
                        FILES2 = string.Empty;
                        FILES3 = string.Empty;
                        FILES4 = string.Empty;
                        FILES5 = string.Empty;
                    }
                }

                if (id.Equals("tbFILES1")) retVal = FILES1;
                if (id.Equals("tbFILES2")) retVal = FILES2;
                if (id.Equals("tbFILES3")) retVal = FILES3;
                if (id.Equals("tbFILES4")) retVal = FILES4;
                if (id.Equals("tbFILES5")) retVal = FILES5;
            }
        }
        return retVal;
    }
    #endregion
    /// <summary>
    /// Runs on every request. The access checks and default dates apply only on the first load,
    /// while the Where filters are rebuilt on every postback so that they always follow the current
    /// date editors.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    { 
        mainlib.mainfunc mf = new mainlib.mainfunc();
        if (!Page.IsPostBack)
        {
            // A result of 0 from CheckUserMenu for this user and the Sel query value sends the
            // user back to the main page.
            if (mf.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0)
            {
                Response.Redirect("MainPage.aspx?Sel=HQ_PostDoc");
                return;
            }

            // A non-empty value from GetUserNO_STORE also redirects, so only accounts for which it
            // returns nothing stay on the page.
            string strTEMP = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());

            if (strTEMP.Length > 0)
            {
                Response.Redirect("MainPage.aspx?Sel=HQ_PostDoc");
                return;
            }

            // First day of the current month. On the 17th, AddDays(-17 + 1) moves back 16 days to
            // the 1st.
            deBEGDT.Date = DateTime.Now.AddDays(-DateTime.Now.Day + 1);
            // Last day of the current month. On the 17th of a 30-day month, AddMonths(1) gives the
            // 17th of the next month, and subtracting that day number (17) lands on the 30th.
            // Month-end dates also work because AddMonths clamps to the shorter month.
            deENDDT.Date = DateTime.Now.AddMonths(1).AddDays(-DateTime.Now.AddMonths(1).Day);
        }

        #region 傳入查詢參數
        // When GetUserNO_STORE_HQ returns an empty value, neither filter is set here, and both
        // data sources keep whatever Where they were given in markup.
        string rNO_STORE_HQ = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        if (rNO_STORE_HQ.Length > 0)
        {
            // Single quotes are doubled so the value stays inside the Entity SQL string literal.
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", rNO_STORE_HQ.Replace("'", "''"));
            // Only the date part of each editor is used, so the range covers the whole end day. An
            // end date on the 31st includes records up to 23:59:59 that day.
            edsPOS_POSTDOC.Where = string.Format(@"it.CREATE_DT >= datetime'{0}' and it.CREATE_DT <= datetime'{1}'", deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
        }
        #endregion
    }
    /// <summary>
    /// UID, CREATE_ID and CREATE_DT are filled in by the insert and update handlers, so their
    /// editors are locked and shaded to show they cannot be typed in.
    /// </summary>
    protected void ASPxGridView1_CellEditorInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewEditorEventArgs e)
    {
        String fieldName = e.Column.FieldName;
        if (fieldName == "UID" || fieldName == "CREATE_ID" || fieldName == "CREATE_DT")
        {
            e.Editor.ReadOnly = true;
            e.Editor.BackColor = Color.LightGray;
        }
    }
    /// <summary>
    /// Prefills the edit form for a new row. RowInserting assigns UID, CREATE_ID and CREATE_DT
    /// again, so the values here are only what the form shows.
    /// </summary>
    protected void ASPxGridView1_InitNewRow(object sender, ASPxDataInitNewRowEventArgs e)
    {
        //> 設定流水號
        ASPxGridView gv = (ASPxGridView)sender;
        if (gv != null)
        {
            GridViewDataColumn colDESCRIPTIONHTML = (GridViewDataColumn)gv.Columns["DESCRIPTIONHTML"];
            // The description column is forced visible in the edit form. The same step is repeated
            // in every handler that shows or re-shows the form.
            colDESCRIPTIONHTML.EditFormSettings.Visible = DefaultBoolean.True;

            e.NewValues["UID"] = Guid.NewGuid().ToString();
            e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
            e.NewValues["CREATE_DT"] = DateTime.Now;
            GridViewDataColumn colNO_STORE = (GridViewDataColumn)gv.Columns["NO_STORE"];
            // The store and level combos live in edit templates. Selecting index 0 requires each
            // to hold at least one item, and its value becomes the new row's default.
            ASPxComboBox cbx_NO_STORE = gv.FindEditRowCellTemplateControl(colNO_STORE, "cbNO_STORE") as ASPxComboBox;
            cbx_NO_STORE.SelectedIndex = 0;
            e.NewValues["NO_STORE"] = cbx_NO_STORE.SelectedItem.Value.ToString();
            GridViewDataColumn colMESGLEVEL = (GridViewDataColumn)gv.Columns["MESGLEVEL"];
            ASPxComboBox cbxMESGLEVEL = gv.FindEditRowCellTemplateControl(colMESGLEVEL, "cbMESGLEVEL") as ASPxComboBox;
            cbxMESGLEVEL.SelectedIndex = 0;
            e.NewValues["MESGLEVEL"] = cbxMESGLEVEL.SelectedItem.Value.ToString();
        }

        // Any expanded detail rows are collapsed when the new-row form opens; StartRowEditing does
        // the same for edits.
        gv.DetailRows.CollapseAllRows();
    }
    protected void ASPxGridView1_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
    {
        // Server-side values replace whatever was posted for these three fields.
        e.NewValues["UID"] = Guid.NewGuid().ToString();
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        e.NewValues["CREATE_DT"] = DateTime.Now;
        ASPxGridView gv = sender as ASPxGridView;
        if (gv != null)
        {
            GridViewDataColumn colNO_STORE = (GridViewDataColumn)gv.Columns["NO_STORE"];
            ASPxComboBox cbx_NO_STORE = gv.FindEditRowCellTemplateControl(colNO_STORE, "cbNO_STORE") as ASPxComboBox;
            // The store comes from the template combo and not from the posted values.
            e.NewValues["NO_STORE"] = cbx_NO_STORE.SelectedItem.Value.ToString();

            GridViewDataColumn colDESCRIPTIONHTML = (GridViewDataColumn)gv.Columns["DESCRIPTIONHTML"];
            colDESCRIPTIONHTML.EditFormSettings.Visible = DefaultBoolean.True;
            ASPxMemo ASPxMemo1 = gv.FindEditRowCellTemplateControl(colDESCRIPTIONHTML, "ASPxMemo1") as ASPxMemo;
            e.NewValues["DESCRIPTIONHTML"] = ASPxMemo1.Text;

            string FILES = string.Empty;
            GridViewDataColumn colFILES = (GridViewDataColumn)gv.Columns["FILES"];
            Panel pnlFILES = gv.FindEditRowCellTemplateControl(colFILES, "pnlFILES") as Panel;

            // Builds FILES as a JSON object, one "ID":"Text" pair per text box in the panel, in
            // control order. For example, boxes tbFILES1 = "a.pdf" and tbFILES2 = "" give
            // {"tbFILES1":"a.pdf","tbFILES2":""}. The text is not JSON-escaped; a name holding a
            // double quote or backslash produces a string the readers fail to parse, and they then
            // show no attachments.
            FILES = "{";
            for (int l = 0; l < pnlFILES.Controls.Count; l++)
            {
                System.Web.UI.Control con = pnlFILES.Controls[l];
                if (con is ASPxTextBox)
                {
                    ASPxTextBox tbl = con as ASPxTextBox;
                    FILES += "\"" + tbl.ID + "\":\"" + tbl.Text + "\",";
                }
            }
            // The trailing comma after the last pair becomes the closing brace. The panel must
            // hold at least one ASPxTextBox, otherwise LastIndexOf returns -1 and Remove throws.
            int idx = FILES.LastIndexOf(",");
            FILES = FILES.Remove(idx, 1).Insert(idx, "}");
            e.NewValues["FILES"] = FILES;
        }

        // RowValidating has already required MESGTIME to be a positive integer. BEG_DATE is the
        // creation day and END_DATE is that day plus MESGTIME days, both as yyyyMMdd. For example,
        // created on the 3rd with MESGTIME 7 gives an END_DATE of the 10th.
        int mesgTime = int.Parse(e.NewValues["MESGTIME"].ToString());
        DateTime fromDate = Convert.ToDateTime(e.NewValues["CREATE_DT"].ToString());
        DateTime newDate = fromDate.AddDays(mesgTime);
        e.NewValues["BEG_DATE"] = fromDate.ToString("yyyyMMdd");
        e.NewValues["END_DATE"] = newDate.ToString("yyyyMMdd");
    }
    /// <summary>
    /// Same steps as RowInserting, except that UID and CREATE_DT are left as posted. CREATE_ID is
    /// overwritten with the current user, so after an edit it holds the last editor's name.
    /// </summary>
    protected void ASPxGridView1_RowUpdating(object sender, ASPxDataUpdatingEventArgs e)
    {
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        ASPxGridView gv = sender as ASPxGridView;
        if (gv != null)
        {
            GridViewDataColumn colNO_STORE = (GridViewDataColumn)gv.Columns["NO_STORE"];
            ASPxComboBox cbx_NO_STORE = gv.FindEditRowCellTemplateControl(colNO_STORE, "cbNO_STORE") as ASPxComboBox;
            e.NewValues["NO_STORE"] = cbx_NO_STORE.SelectedItem.Value.ToString();

            GridViewDataColumn colDESCRIPTIONHTML = (GridViewDataColumn)gv.Columns["DESCRIPTIONHTML"];
            colDESCRIPTIONHTML.EditFormSettings.Visible = DefaultBoolean.True;
            ASPxMemo ASPxMemo1 = gv.FindEditRowCellTemplateControl(colDESCRIPTIONHTML, "ASPxMemo1") as ASPxMemo;
            e.NewValues["DESCRIPTIONHTML"] = ASPxMemo1.Text;

            string FILES = string.Empty;
            GridViewDataColumn colFILES = (GridViewDataColumn)gv.Columns["FILES"];
            Panel pnlFILES = gv.FindEditRowCellTemplateControl(colFILES, "pnlFILES") as Panel;

            FILES = "{";
            for (int l = 0; l < pnlFILES.Controls.Count; l++)
            {
                System.Web.UI.Control con = pnlFILES.Controls[l];
                if (con is ASPxTextBox)
                {
                    ASPxTextBox tbl = con as ASPxTextBox;
                    FILES += "\"" + tbl.ID + "\":\"" + tbl.Text + "\",";
                }
            }
            int idx = FILES.LastIndexOf(",");
            FILES = FILES.Remove(idx, 1).Insert(idx, "}");
            e.NewValues["FILES"] = FILES;
        }

        // CREATE_DT is not changed here, so BEG_DATE stays the original creation day and END_DATE
        // moves only when MESGTIME changes.
        int mesgTime = int.Parse(e.NewValues["MESGTIME"].ToString());
        DateTime fromDate = Convert.ToDateTime(e.NewValues["CREATE_DT"].ToString());
        DateTime newDate = fromDate.AddDays(mesgTime);
        e.NewValues["BEG_DATE"] = fromDate.ToString("yyyyMMdd");
        e.NewValues["END_DATE"] = newDate.ToString("yyyyMMdd");
    }
    /// <summary>
    /// Fills the detail area of the row that was expanded or collapsed: it shows the description
    /// and builds one hyperlink per stored attachment name.
    /// </summary>
    protected void ASPxGridView1_DetailRowExpandedChanged(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewDetailRowEventArgs e)
    {
        ASPxGridView gv = sender as ASPxGridView;
        if (gv != null)
        {
            // Focusing the row makes FocusedRowIndex, and therefore GetFiles, refer to the row the
            // user expanded.
            gv.FocusedRowIndex = e.VisibleIndex;
            string rDESCRIPTIONHTML = gv.GetRowValues(gv.FocusedRowIndex, "DESCRIPTIONHTML").ToString();
            // FindControl returns the first ASPxMemo2 anywhere in the grid.
            ASPxMemo ctlDESCRIPTIONHTML = FindControl<ASPxMemo>(gv, "ASPxMemo2");
            if (ctlDESCRIPTIONHTML != null)
            {
                ctlDESCRIPTIONHTML.Text = rDESCRIPTIONHTML;
            }


            string FILES1 = string.Empty;
            string FILES2 = string.Empty;
            string FILES3 = string.Empty;
            string FILES4 = string.Empty;
            string FILES5 = string.Empty;
            string fvFILES = string.Empty;
            // DOCPath21 is the prefix for the link URLs. The upload handler saves files under
            // DOCPath2, a separate setting.
            string rPosPath = WebConfigurationManager.AppSettings["DOCPath21"];
            fvFILES = gv.GetRowValues(gv.FocusedRowIndex, "FILES").ToString();
            // The JSON is read the same way as in GetFiles. A parse failure leaves all five names
            // empty.
            if (fvFILES.Length > 0)
            {
                try
                {
                    JObject json = JObject.Parse(fvFILES);
                    string[] jsonKey = json.Properties().Select(item => item.Name).ToArray();
                    string[] jsonValue = json.Properties().Select(item => item.Value.ToString()).ToArray();
                    for (int i = 0; i < json.Count; i++)
                    {
                        string jsonKeyValue = jsonKey[i];
                        string jsonValueValue = jsonValue[i].Replace("\"", "");
                        if (jsonKeyValue.Equals("tbFILES1")) FILES1 = jsonValueValue;
                        if (jsonKeyValue.Equals("tbFILES2")) FILES2 = jsonValueValue;
                        if (jsonKeyValue.Equals("tbFILES3")) FILES3 = jsonValueValue;
                        if (jsonKeyValue.Equals("tbFILES4")) FILES4 = jsonValueValue;
                        if (jsonKeyValue.Equals("tbFILES5")) FILES5 = jsonValueValue;
                    }
                }
                catch (Exception)
                {
                    FILES1 = string.Empty;
                    FILES2 = string.Empty;
                    FILES3 = string.Empty;
                    FILES4 = string.Empty;
                    FILES5 = string.Empty;
                }
            }

            ASPxPanel ctlExpand = FindControl<ASPxPanel>(gv, "expandFILES");
            if (ctlExpand != null)
            {
                // myIdx grows only when a link is added, so IDs stay consecutive. With only FILES1
                // and FILES3 set, the links are ASPxHyperLink100 for FILES1 and ASPxHyperLink101
                // for FILES3, and allCount ends at 2.
                int myIdx = 100;
                int allCount = 0;
                for (int i = 0; i < 5; i++)
                {
                    string myID = string.Empty;
                    string myName = string.Empty;
                    string myPath = string.Empty;
                    switch (i)
                    {
                        case 0:
                            if (FILES1.Length > 0)
                            {
                                myID = string.Format("ASPxHyperLink{0}", myIdx);
                                myName = FILES1;
                                // The prefix and file name are joined with no separator, so
                                // DOCPath21 must end with one.
                                myPath = string.Format("{0}{1}", rPosPath, FILES1);
                                allCount++;
                            }
                            break;
                        case 1:
                            if (FILES2.Length > 0)
                            {
                                myID = string.Format("ASPxHyperLink{0}", myIdx);
                                myName = FILES2;
                                myPath = string.Format("{0}{1}", rPosPath, FILES2);
                                allCount++;
                            }
                            break;
                        case 2:
                            if (FILES3.Length > 0)
                            {
                                myID = string.Format("ASPxHyperLink{0}", myIdx);
                                myName = FILES3;
                                myPath = string.Format("{0}{1}", rPosPath, FILES3);
                                allCount++;
                            }
                            break;
                        case 3:
                            if (FILES4.Length > 0)
                            {
                                myID = string.Format("ASPxHyperLink{0}", myIdx);
                                myName = FILES4;
                                myPath = string.Format("{0}{1}", rPosPath, FILES4);
                                allCount++;
                            }
                            break;
                        case 4:
                            if (FILES5.Length > 0)
                            {
                                myID = string.Format("ASPxHyperLink{0}", myIdx);
                                myName = FILES5;
                                myPath = string.Format("{0}{1}", rPosPath, FILES5);
                                allCount++;
                            }
                            break;
                    }
                    if (myID.Length > 0)
                    {
                        DevExpress.Web.ASPxEditors.ASPxHyperLink hyL = new ASPxHyperLink();
                        hyL.CssPostfix = "button";
                        hyL.CssClass = "button mail icon";
                        hyL.ID = myID;
                        hyL.Text = myName;
                        hyL.NavigateUrl = myPath;
                        hyL.Target = "_blank";
                        // Each link opens in a new window and is styled as a button.
                        ctlExpand.Controls.Add(hyL);
                        myIdx++;
                    }
                }
                // The expandMesg label is shown only when none of the five names is set. It is
                // used without a null check, so it must exist whenever expandFILES does.
                ASPxLabel ctlMesg = FindControl<ASPxLabel>(gv, "expandMesg");
                if (allCount == 0)
                {
                    ctlMesg.Visible = true;
                }
                else
                    ctlMesg.Visible = false;
            }
        }
    }
    /// <summary>
    /// Runs for each data cell and replaces the raw values of four columns with display text in
    /// their template labels.
    /// </summary>
    protected void ASPxGridView1_HtmlDataCellPrepared(object sender, ASPxGridViewTableDataCellEventArgs e)
    {
        ASPxGridView gv = sender as ASPxGridView;
        mainlib.mainfunc mf = new mainlib.mainfunc();
        if (gv != null)
        {
            #region NO_STORE 顯示店家名稱
            if (e.DataColumn.FieldName == "NO_STORE")
            {
                ASPxLabel labNO_STORE = gv.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labNO_STORE") as ASPxLabel;
                dblib.cPOS_NM_STORE rPOS_NM_STORE = new dblib.cPOS_NM_STORE();
                rPOS_NM_STORE.MsgId = "";
                // The store code is turned into a name with one GetPOS_NM_STORE lookup per
                // rendered row.
                rPOS_NM_STORE.NO_STORE = mf.ISDBNULLT(e.CellValue.ToString());
                rPOS_NM_STORE.NM_STORE = "";
                rPOS_NM_STORE.KEY_TEXT = "";
                rPOS_NM_STORE = mf.GetPOS_NM_STORE(rPOS_NM_STORE);
                labNO_STORE.Text = rPOS_NM_STORE.NM_STORE;

                // Only in the row being edited is the template combo set to the row's store code.
                ASPxComboBox cbxNO_STORE = FindControl<ASPxComboBox>(gv, "cbNO_STORE");
                if (cbxNO_STORE != null && e.VisibleIndex == gv.EditingRowVisibleIndex)
                {
                    // A single item is selected directly. Otherwise the loop selects the item
                    // whose value equals the cell's code and stops at the first match.
                    if (cbxNO_STORE.Items.Count == 1)
                    {
                        cbxNO_STORE.SelectedIndex = 0;
                    }
                    else
                    {
                        for (int j = 0; j < cbxNO_STORE.Items.Count; j++)
                        {
                            string itemIdx = cbxNO_STORE.Items[j].Value.ToString();
                            bool bolBreak = false;
                            if (itemIdx.Equals(mf.ISDBNULLT(e.CellValue.ToString())))
                            {
                                cbxNO_STORE.SelectedIndex = j; //Index
                                bolBreak = true;
                            }

                            if (bolBreak) break;
                        }
                    }
                    // When an existing row is edited, the store can no longer be changed.
                    // RowUpdating still reads the combo's selected item, so the original store is
                    // written back.
                    if (!ASPxGridView1.IsNewRowEditing)
                    {
                        cbxNO_STORE.Enabled = false;
                    }
                }
            }
            #endregion
            #region DESCRIPTIONHTML 說明
            if (e.DataColumn.FieldName == "DESCRIPTIONHTML")
            {
                ASPxLabel labDESCRIPTIONHTML = gv.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labDESCRIPTIONHTML") as ASPxLabel;
                // The list always shows fixed text in place of the description; the full text
                // appears in the memo of the expanded detail row.
                labDESCRIPTIONHTML.Text = "展開可查看內容...";
            }
            #endregion
            #region MESGLEVEL 訊息重要性
            if (e.DataColumn.FieldName == "MESGLEVEL")
            {
                ASPxLabel labMESGLEVEL = gv.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labMESGLEVEL") as ASPxLabel;
                // "H" gets the important label and any other value gets the normal one, matching
                // the H and L values offered in the header filter.
                if (e.CellValue.ToString() == "H")
                {
                    labMESGLEVEL.Text = "重要";
                }
                else
                {
                    labMESGLEVEL.Text = "一般";
                }
            }
            #endregion
            #region FILES
            if (e.DataColumn.FieldName == "FILES")
            {
                ASPxLabel labFILES = gv.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labFILES") as ASPxLabel;
                // Counts non-empty attachment names. For example,
                // {"tbFILES1":"a.pdf","tbFILES2":"","tbFILES3":"b.doc"} gives vCount 2 and the
                // label shows 2 attachments.
                string fvFILE = mf.ISDBNULLT(e.CellValue);
                string letTxt = string.Empty;
                int vCount = 0;
                if (fvFILE.Length > 0)
                {
                    try
                    {
                        JObject json = JObject.Parse(fvFILE);
                        string[] jsonKey = json.Properties().Select(item => item.Name).ToArray();
                        string[] jsonValue = json.Properties().Select(item => item.Value.ToString()).ToArray();
                        if (json.Count > 0)
                        {
                            for (int i = 0; i < json.Count; i++)
                            {
                                string jsonKeyValue = jsonKey[i];
                                string jsonValueValue = jsonValue[i].Replace("\"", "");
                                // letTxt joins all the names only to test whether any is
                                // non-empty.
                                letTxt += jsonValueValue;
                                if (jsonValueValue.Length > 0) vCount++;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        letTxt = "";
                    }
                }

                if (letTxt.Length > 0)
                {
                    labFILES.Text = string.Format("有 {0} 個附件", vCount);
                }
                else
                {
                    // The cell is left blank when FILES is empty, every name is empty, or the JSON
                    // does not parse.
                    labFILES.Text = "";
                }
            }
            #endregion

        }
    }
    protected void ASPxGridView1_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
    {        
        mainlib.mainfunc mf = new mainlib.mainfunc();
        string sNO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
    }
    /// <summary>
    /// Rejects the row when SUBJECT is empty, or when MESGTIME is empty, not an integer, or zero or
    /// less. Each error goes to its column, and a combined message goes to RowError. For example,
    /// MESGTIME "abc" makes Convert.ToInt32 throw, and the exception text is appended to the row
    /// message; "0" yields the must-be-greater-than-zero error.
    /// </summary>
    protected void ASPxGridView1_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        bool bolErr = false;
        string errTxt = "";
        ASPxGridView gv = sender as ASPxGridView;
        #region 主旨
        if (mf.ISDBNULLT(e.NewValues["SUBJECT"]).Length == 0)
        {
            AddError(e.Errors, ASPxGridView1.Columns["SUBJECT"], "主旨不可空白");
            errTxt += "(主旨)";
            bolErr = true;
        }
        #endregion
        #region 保留天數
        if (mf.ISDBNULLT(e.NewValues["MESGTIME"]).Length == 0)
        {
            AddError(e.Errors, ASPxGridView1.Columns["MESGTIME"], "保留天數不可空白");
            errTxt += "(保留天數)";
            bolErr = true;
        }
        else
        {
            try
            {
                int letN = Convert.ToInt32(e.NewValues["MESGTIME"].ToString());
                if (letN <= 0)
                {
                    AddError(e.Errors, ASPxGridView1.Columns["MESGTIME"], "保留天數必須大於0");
                    errTxt += "(保留天數)";
                    bolErr = true;
                }
            }
            catch (Exception errs)
            {
                AddError(e.Errors, ASPxGridView1.Columns["MESGTIME"], "保留天數輸入型態錯誤");
                errTxt += "(保留天數)" + errs.ToString();
                bolErr = true;
            }
        }
        #endregion
        if (bolErr)
        {
            // The prefix of the row message tells apart a failed insert and a failed edit.
            if (ASPxGridView1.IsNewRowEditing)
            {
                e.RowError = "新增錯誤" + errTxt;
            }
            else
            {
                e.RowError = "修改錯誤" + errTxt;
            }
            // The edit form is shown again with the errors, so the description column must be made
            // visible again.
            GridViewDataColumn colDESCRIPTIONHTML = (GridViewDataColumn)gv.Columns["DESCRIPTIONHTML"];
            colDESCRIPTIONHTML.EditFormSettings.Visible = DefaultBoolean.True;
        }
    }
    /// <summary>
    /// Keeps only the first message for each column; later errors for the same column are ignored.
    /// </summary>
    private void AddError(Dictionary<GridViewColumn, string> errors, GridViewColumn column, string errorText)
    {
        if (errors.ContainsKey(column)) return;
        errors[column] = errorText;
    }
    /// <summary>
    /// Prepares the edit form of an existing row the same way InitNewRow prepares a new one.
    /// </summary>
    protected void ASPxGridView1_StartRowEditing(object sender, ASPxStartRowEditingEventArgs e)
    {
        ASPxGridView gv = sender as ASPxGridView;
        GridViewDataColumn colDESCRIPTIONHTML = (GridViewDataColumn)gv.Columns["DESCRIPTIONHTML"];
        colDESCRIPTIONHTML.EditFormSettings.Visible = DefaultBoolean.True;

        gv.DetailRows.CollapseAllRows();
    }
    /// <summary>
    /// Replaces the default header-filter values of three columns with their own lists and filter
    /// expressions. SqlDataSource1 is shared, and its SelectCommand is rewritten for each column
    /// that needs data.
    /// </summary>
    protected void ASPxGridView1_HeaderFilterFillItems(object sender, ASPxGridViewHeaderFilterEventArgs e)
    {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        dblib.cPOS_NM_STORE tempPOS_NM_STORE = new dblib.cPOS_NM_STORE();
        #region 營運單位
        if (e.Column.FieldName == "NO_STORE")
        {
            e.Values.Clear();
            DataView OBJdvTEMP = new DataView();
            // Store names are selected in store-code order. Each name is then mapped back to its
            // code with GetPOS_NO_STORE, so an item shows the name but filters on an exact
            // NO_STORE match.
            SqlDataSource1.SelectCommand = "select NM_STORE from dbo.POS_storedat order by NO_STORE";
            SqlDataSource1.SelectParameters.Clear();
            OBJdvTEMP = (DataView)SqlDataSource1.Select(System.Web.UI.DataSourceSelectArguments.Empty);
            if (OBJdvTEMP.Count > 0)
            {
                DataTable myDT = OBJdvTEMP.ToTable();
                foreach (DataRow myRow in myDT.Rows)
                {
                    // The query returns one column, so each row adds exactly one filter item.
                    foreach (DataColumn column in myDT.Columns)
                    {
                        tempPOS_NM_STORE.MsgId = "";
                        tempPOS_NM_STORE.NO_STORE = "";
                        tempPOS_NM_STORE.NM_STORE = mf.ISDBNULLT(myRow[column].ToString());
                        tempPOS_NM_STORE.KEY_TEXT = "";
                        tempPOS_NM_STORE = mf.GetPOS_NO_STORE(tempPOS_NM_STORE);
                        // A failed lookup that leaves NO_STORE null becomes an empty code instead
                        // of throwing.
                        e.AddValue(myRow[column].ToString(), String.Empty, String.Format("[NO_STORE] = '{0}'", (tempPOS_NM_STORE.NO_STORE ?? "").Replace("'", "''")));
                    }
                }
            }
        }
        #endregion
        #region 建立者
        if (e.Column.FieldName == "CREATE_ID")
        {
            e.Values.Clear();
            DataView OBJdvTEMP = new DataView();
            SqlDataSource1.SelectCommand = "SELECT USER_NAME FROM DBO.SYS_USERDAT ORDER BY USER_NAME";
            SqlDataSource1.SelectParameters.Clear();
            OBJdvTEMP = (DataView)SqlDataSource1.Select(System.Web.UI.DataSourceSelectArguments.Empty);
            if (OBJdvTEMP.Count > 0)
            {
                DataTable myDT = OBJdvTEMP.ToTable();
                foreach (DataRow myRow in myDT.Rows)
                {
                    foreach (DataColumn column in myDT.Columns)
                    {
                        // The creator filter is a substring match, so a user name that is part of
                        // another name also selects that other user's rows.
                        e.AddValue(myRow[column].ToString(), String.Empty, String.Format("[CREATE_ID] like '%{0}%'", myRow[column].ToString().Replace("'", "''")));
                    }
                }
            }
        }
        #endregion
        // The level filter has two fixed items, matching the L and H values shown in the cells.
        if (e.Column.FieldName == "MESGLEVEL")
        {
            e.Values.Clear();
            e.AddValue("一般", String.Empty, "[MESGLEVEL] = 'L'");
            e.AddValue("重要", String.Empty, "[MESGLEVEL] = 'H'");
        }
    }
    /// <summary>
    /// Saves the uploaded file under the DOCPath2 folder and writes the saved name into
    /// ASPxTextBox1 in the popup, where the user can carry it over to an attachment box.
    /// </summary>
    protected void btnFileUpload_Click(object sender, EventArgs e)
    {
        ASPxGridView gv = this.FindControl<ASPxGridView>("ASPxGridView1");
        GridViewDataColumn colDESCRIPTIONHTML = (GridViewDataColumn)gv.Columns["DESCRIPTIONHTML"];
        // The description column is kept visible because the edit form is rendered again after
        // this postback.
        colDESCRIPTIONHTML.EditFormSettings.Visible = DefaultBoolean.True;

        ASPxPopupControl Popup = this.FindControl<ASPxPopupControl>("ASPxPopupControl1");
        FileUpload fuPopup = FindControl<FileUpload>(Popup, "FileUpload1");

        System.Web.HttpBrowserCapabilities browser = Request.Browser;
        string browserName = browser.Browser;
        if (fuPopup.HasFile)
        {
            string SavePath = System.Web.Configuration.WebConfigurationManager.AppSettings["DOCPath2"];
            string Filename = string.Empty;
            // For Firefox and Chrome, Path.GetFileName keeps only the name part of the posted file
            // name; other browsers use FileName.
            if (browserName.Equals("Firefox") || browserName.Equals("Chrome"))
                Filename = System.IO.Path.GetFileName(FileUpload1.PostedFile.FileName);
            else
                Filename = FileUpload1.FileName;

            // An existing file of the same name is not overwritten. The new one gets a
            // 32-character GUID and an underscore in front of its name.
            if (System.IO.File.Exists(SavePath + Filename))
                Filename = Guid.NewGuid().ToString("N") + "_" + Filename;
            // The folder setting and the file name are joined directly, so DOCPath2 must end with
            // a path separator.
            FileUpload1.SaveAs(SavePath + Filename);

            ASPxTextBox tbFileName = FindControl<ASPxTextBox>(Popup, "ASPxTextBox1");
            tbFileName.Text = Filename;

            showAlert("上傳成功！請記得關閉附件上傳試窗，這樣才算上傳完成。");
        }
        else
        {
            showAlert("請先讀取檔案。");
        }

    }
    protected void ASPxGridView1_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e)
    {
        // Only data rows get the hover effect, not header, group or edit rows.
        if (e.RowType != GridViewRowType.Data) return;

        // The row's current background is saved in a page-global script variable on mouse-over and
        // restored from it on mouse-out.
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }
    /// <summary>
    /// Page_Load has already applied the date filter from these editors on this postback. This
    /// handler checks the range and rewrites the filter whatever the user's store setting.
    /// </summary>
    protected void btnQUERY_Click(object sender, EventArgs e)
    {
        DateTime _BEGDT = Convert.ToDateTime(deBEGDT.Text);
        DateTime _ENDDT = Convert.ToDateTime(deENDDT.Text);
        // A negative day count means the end date is before the begin date. For example, begin on
        // the 10th and end on the 5th gives -5, which resets the end to the begin date and returns
        // without changing the filter. Equal dates give 0, which is allowed.
        TimeSpan ts = new TimeSpan(_ENDDT.Ticks - _BEGDT.Ticks);
        int iCount = ts.Days;
        if (iCount < 0)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }

        edsPOS_POSTDOC.Where = string.Format(@"it.CREATE_DT >= datetime'{0}' and it.CREATE_DT <= datetime'{1}'", deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
    }
}
