// Stand-in for the DevExpress ASPx editors, panel and popup that hq_postdoc uses (no DevExpress package is served):
// each is the matching System.Web.UI.WebControls control, rendered as plain HTML with ordinary postbacks.
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxTextBox : TextBox { }

    public class ASPxMemo : TextBox
    {
        public ASPxMemo() { TextMode = TextBoxMode.MultiLine; }

        // Mono indents a textarea's text along with the tags around it, and the browser would keep that indent as text.
        protected override void Render(HtmlTextWriter writer)
        {
            int indent = writer.Indent;
            writer.Indent = 0;
            base.Render(writer);
            writer.Indent = indent;
        }
    }

    public class ASPxDateEdit : TextBox
    {
        public DateTime Date
        {
            get { DateTime date; DateTime.TryParse(Text, out date); return date; }
            set { Text = value.ToString("yyyy-MM-dd"); }
        }
    }

    public class ASPxButton : Button { }

    public class ASPxLabel : Label { }

    public class ASPxHyperLink : HyperLink
    {
        public string CssPostfix { get; set; }
    }

    public class ASPxComboBox : DropDownList
    {
        object value;

        [Bindable(true, BindingDirection.TwoWay)]
        public object Value
        {
            get { return SelectedItem == null ? null : SelectedItem.Value; }
            set { this.value = value; SelectValue(); }
        }

        void SelectValue()
        {
            ListItem item = Items.FindByValue(Convert.ToString(value));
            if (item != null) SelectedIndex = Items.IndexOf(item);
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            SelectValue();
        }
    }
}

namespace DevExpress.Web.ASPxPanel
{
    public class ASPxPanel : Panel { }
}

namespace DevExpress.Web.ASPxPopupControl
{
    public class ASPxPopupControl : Panel { }
}

namespace DevExpress.Web.ASPxTabControl
{
    public class ASPxPageControl : WebControl { }
}
