<%@ Page Language="C#" Inherits="HQ_PostDoc" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>總部公告</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
        建立日期
        <dx:ASPxDateEdit ID="deBEGDT" runat="server" /> ~ <dx:ASPxDateEdit ID="deENDDT" runat="server" />
        <dx:ASPxButton ID="btnQUERY" runat="server" Text="查詢" OnClick="btnQUERY_Click" />
        <dx:ASPxGridView ID="ASPxGridView1" runat="server" DataSourceID="edsPOS_POSTDOC" KeyFieldName="UID"
            OnCellEditorInitialize="ASPxGridView1_CellEditorInitialize" OnInitNewRow="ASPxGridView1_InitNewRow"
            OnRowInserting="ASPxGridView1_RowInserting" OnRowUpdating="ASPxGridView1_RowUpdating"
            OnRowValidating="ASPxGridView1_RowValidating" OnStartRowEditing="ASPxGridView1_StartRowEditing"
            OnDetailRowExpandedChanged="ASPxGridView1_DetailRowExpandedChanged" OnHtmlDataCellPrepared="ASPxGridView1_HtmlDataCellPrepared"
            OnHtmlRowCreated="ASPxGridView1_HtmlRowCreated" OnCommandButtonInitialize="ASPxGridView1_CommandButtonInitialize"
            OnHeaderFilterFillItems="ASPxGridView1_HeaderFilterFillItems">
            <Columns>
                <dx:GridViewDataColumn FieldName="UID" Caption="編號" Visible="False" EditFormSettings-Visible="True" />
                <dx:GridViewDataColumn FieldName="CREATE_ID" Caption="建立者" Settings-AllowHeaderFilter="True" />
                <dx:GridViewDataColumn FieldName="CREATE_DT" Caption="建立時間" />
                <dx:GridViewDataColumn FieldName="NO_STORE" Caption="營運單位" Settings-AllowHeaderFilter="True">
                    <DataItemTemplate><dx:ASPxLabel ID="labNO_STORE" runat="server" /></DataItemTemplate>
                    <EditItemTemplate>
                        <dx:ASPxComboBox ID="cbNO_STORE" runat="server" DataSourceID="edsPOS_storedat"
                            DataTextField="NM_STORE" DataValueField="NO_STORE" Value='<%# Bind("NO_STORE") %>' />
                    </EditItemTemplate>
                </dx:GridViewDataColumn>
                <dx:GridViewDataColumn FieldName="SUBJECT" Caption="主旨" />
                <dx:GridViewDataColumn FieldName="MESGTIME" Caption="保留天數" />
                <dx:GridViewDataColumn FieldName="MESGLEVEL" Caption="重要性" Settings-AllowHeaderFilter="True">
                    <DataItemTemplate><dx:ASPxLabel ID="labMESGLEVEL" runat="server" /></DataItemTemplate>
                    <EditItemTemplate>
                        <dx:ASPxComboBox ID="cbMESGLEVEL" runat="server" Value='<%# Bind("MESGLEVEL") %>'>
                            <asp:ListItem Text="一般" Value="L" />
                            <asp:ListItem Text="重要" Value="H" />
                        </dx:ASPxComboBox>
                    </EditItemTemplate>
                </dx:GridViewDataColumn>
                <dx:GridViewDataColumn FieldName="DESCRIPTIONHTML" Caption="說明">
                    <DataItemTemplate><dx:ASPxLabel ID="labDESCRIPTIONHTML" runat="server" /></DataItemTemplate>
                    <EditItemTemplate><dx:ASPxMemo ID="ASPxMemo1" runat="server" Rows="5" Columns="60" Text='<%# Bind("DESCRIPTIONHTML") %>' /></EditItemTemplate>
                </dx:GridViewDataColumn>
                <dx:GridViewDataColumn FieldName="FILES" Caption="附件">
                    <DataItemTemplate><dx:ASPxLabel ID="labFILES" runat="server" /></DataItemTemplate>
                    <EditItemTemplate>
                        <asp:Panel ID="pnlFILES" runat="server">
                            <dx:ASPxTextBox ID="tbFILES1" runat="server" Text='<%# GetFiles("tbFILES1") %>' /><br />
                            <dx:ASPxTextBox ID="tbFILES2" runat="server" Text='<%# GetFiles("tbFILES2") %>' /><br />
                            <dx:ASPxTextBox ID="tbFILES3" runat="server" Text='<%# GetFiles("tbFILES3") %>' /><br />
                            <dx:ASPxTextBox ID="tbFILES4" runat="server" Text='<%# GetFiles("tbFILES4") %>' /><br />
                            <dx:ASPxTextBox ID="tbFILES5" runat="server" Text='<%# GetFiles("tbFILES5") %>' />
                        </asp:Panel>
                    </EditItemTemplate>
                </dx:GridViewDataColumn>
                <dx:GridViewDataColumn FieldName="BEG_DATE" Caption="開始日" EditFormSettings-Visible="False" />
                <dx:GridViewDataColumn FieldName="END_DATE" Caption="結束日" EditFormSettings-Visible="False" />
            </Columns>
            <DetailRowTemplate>
                <dx:ASPxMemo ID="ASPxMemo2" runat="server" Rows="5" Columns="60" ReadOnly="True" />
                <dx:ASPxPanel ID="expandFILES" runat="server" />
                <dx:ASPxLabel ID="expandMesg" runat="server" Text="沒有附件" />
            </DetailRowTemplate>
        </dx:ASPxGridView>
        <dx:ASPxPopupControl ID="ASPxPopupControl1" runat="server" GroupingText="附件上傳">
            <asp:FileUpload ID="FileUpload1" runat="server" />
            <dx:ASPxButton ID="btnFileUpload" runat="server" Text="上傳" OnClick="btnFileUpload_Click" />
            檔名 <dx:ASPxTextBox ID="ASPxTextBox1" runat="server" />
        </dx:ASPxPopupControl>
        <asp:EntityDataSource ID="edsPOS_POSTDOC" runat="server" ConnectionString="name=POS" EntitySetName="POS_POSTDOC"
            EnableInsert="True" EnableUpdate="True" />
        <asp:EntityDataSource ID="edsPOS_storedat" runat="server" ConnectionString="name=POS" EntitySetName="POS_storedat" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:POS %>"
            ProviderName="<%$ ConnectionStrings:POS.ProviderName %>" />
    </form>
</body>
</html>
