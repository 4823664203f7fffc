using System.Collections.Generic;
using MvvmHelpers;
using Xamarin.Forms;

namespace GarmeNix
{
    /// <summary>
    /// One node of the accounts tree: a client (AccountID 0) or one of its accounts. The tree page
    /// binds ClientName, Icon, TextColor and BGColor.
    /// </summary>
    public class TreeNode : ObservableObject
    {
        public long AccountID { get; set; }

        public long AccountType { get; set; }

        public string ClientID { get; set; }

        public string ParentID { get; set; }

        public string ClientName { get; set; }

        public string NameOnly { get; set; }

        public string ClientType { get; set; }

        public string Username { get; set; }

        string icon;
        public string Icon
        {
            get => icon;
            set => SetProperty(ref icon, value);
        }

        public bool DemoAccount { get; set; }

        public bool DontLiquidate { get; set; }

        public bool IsMargin { get; set; }

        public bool LockLiquidate { get; set; }

        Color bgColor;
        public Color BGColor
        {
            get => bgColor;
            set => SetProperty(ref bgColor, value);
        }

        Color textColor;
        public Color TextColor
        {
            get => textColor;
            set => SetProperty(ref textColor, value);
        }

        public List<TreeNode> Children { get; set; } = new List<TreeNode>();

        public TreeNode ParentClient { get; set; }

        /// <summary>
        /// An account shows the user image, a client the image of a user with sub-accounts.
        /// </summary>
        public void FillIcon()
        {
            Icon = AccountID > 0 ? "ic_user" : "ic_user_cog";
        }
    }
}
