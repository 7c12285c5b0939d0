/*
 * Tree node that carries an arbitrary object in NodeInfo across postbacks. SaveViewState packs
 * NodeInfo together with the base node state into a two-slot array, and LoadViewState unpacks that
 * same layout, so NodeInfo must be a type that view state can serialize.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Web.Util;
using System.Web.UI.WebControls;
using System.Web;
using GARRETRA.WebParts.DataProvider;
using System.Web.UI;

namespace GARRETRA.WebParts.Utilities
{
    public class ExtendedTreeNode : TreeNode
    {
        private Object _dataInfo;

        public Object NodeInfo
        {
            get { return _dataInfo; }
            set { _dataInfo = value; }
        }

        public ExtendedTreeNode(string nodeName)
            : base(nodeName)
        {

        }

        public ExtendedTreeNode()
        {
        }

        public ExtendedTreeNode(TreeView owner, bool isRoot) :
            base(owner, isRoot) { }

        /// <summary>
        /// Expects the array written by SaveViewState: slot 0 is restored into NodeInfo and slot 1
        /// is handed back to TreeNode as its own state.
        /// </summary>
        protected override void LoadViewState(object state)
        {
            object[] extendedState = state as object[];
            this.NodeInfo = extendedState[0];
            base.LoadViewState(extendedState[1]);
        }

        protected override object SaveViewState()
        {
            object[] extendedState = new object[2];
            extendedState[1] = base.SaveViewState();
            extendedState[0] = this.NodeInfo;

            return extendedState;
        }  

    }
}
