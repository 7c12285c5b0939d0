/*
 * Tree view that overrides node creation, so nodes rebuilt from view state on postback are
 * ExtendedTreeNode instances and keep their NodeInfo.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Web.Util;
using System.Web.UI.WebControls;
using System.Web;
using GARRETRA.WebParts.DataProvider;
using System.Web.UI;



namespace GARRETRA.WebParts.Utilities
{
    public class ExtendedTreeView : TreeView
    {
        protected override TreeNode CreateNode()
        {
            return new ExtendedTreeNode(this, false);
        }
    }
}
