// Stand-in for the SharePoint page classes the web parts use (Microsoft.SharePoint.WebControls,
// .WebPartPages, .Utilities): the layouts page base, the tool pane that hosts editor parts, the preview
// container, and the script string encoder.
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebControls
{
    public class LayoutsPageBase : Page
    {
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    public class ToolPane : EditorZoneBase
    {
        private readonly Button _cancel = new Button { ID = "Cancel", Text = "Cancel" };

        public Button Cancel
        {
            get { return _cancel; }
        }

        protected override EditorPartChrome CreateEditorPartChrome()
        {
            return new EditorPartChrome(this);
        }

        protected override EditorPartCollection CreateEditorParts()
        {
            return new EditorPartCollection();
        }
    }

    public class WebPartPreview : Control
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPHttpUtility
    {
        /// <summary>
        /// Encodes text for use inside a quoted script string literal.
        /// </summary>
        public static string EcmaScriptStringLiteralEncode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                if (c == '\\' || c == '\'' || c == '"')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < ' ' || c == '<' || c == '>' || c == '&')
                {
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
