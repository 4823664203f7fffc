/*
 * Builds a tree of client and account nodes from the shared accounts buffer, rooted at the
 * logged-in client, and filters it for a search box. The constructor fills a flat node list, links
 * it into parent/child form, shows the whole tree through DisplaySource, and then flattens the
 * tree's leaves into SearchList. SearchCommand filters those leaves by account number or name and
 * swaps the result into DisplaySource, which the view binds to. SearchList has to be built after
 * Source is final, because it holds the same node objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeNix.Responses;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Windows.Input;
using GarmeNix.Views;
using GarmeNix.Models;

namespace GarmeNix.ViewModels
{
    public class TreeViewModel : BaseViewModel
    {
        /// <summary>
        /// The search list contains the search suggestions.
        /// </summary>
        private List<TreeNode> _searchList;
        public ICommand SearchCommand { get; }
        public List<TreeNode> SearchList
        {
            get { return _searchList; }
            set { SetProperty(ref _searchList, value); }
        }
        /// <summary>
        /// The Source base contains the original items.
        /// </summary>
        private List<TreeNode> _Source;
        public List<TreeNode> Source
        {
            get { return _Source; }
            set { SetProperty(ref _Source, value); }
        }
        /// <summary>
        /// The display source contains the filtered items.
        /// </summary>
        private List<TreeNode> _displaySource;
        public List<TreeNode> DisplaySource
        {
            get { return _displaySource; }
            set { SetProperty(ref _displaySource, value); }
        }
        /// <summary>
        /// Every node made from the accounts buffer, in buffer order. FillRecursive links these
        /// nodes into a tree.
        /// </summary>
        private List<TreeNode> _allNodes;
        public List<TreeNode> AllNodes
        {
            get { return _allNodes; }
            set { SetProperty(ref _allNodes, value); }
        }
        /// <summary>
        /// True when the current DisplaySource has no nodes, so the view can show an empty-results
        /// state.
        /// </summary>
        private bool _isListEmpty;
        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set { SetProperty(ref _isListEmpty, value); }
        }
        public TreePage TreePage { get; internal set; }

        public TreeViewModel()
        {
            //Initialize Source
            Source = new List<TreeNode>();
            //Initialize Filtered Source
            DisplaySource = new List<TreeNode>();
            AllNodes = new List<TreeNode>();
            //Initialize Nodes List with data to bind
            FillList();
            //Initialized Filtered TreeView Source to TreeView Data Source
            DisplaySource = Source;
            //Initialized SearchBox "OnTextChanged" event Command
            SearchCommand = new Command<string>(query => SearchExecute(query));

            // List to hold the suggestions
            SearchList = new List<TreeNode>();

            ConvertIntoSimpleList(Source);
        }

        /// <summary>
        /// This method triggers when user search with some text.
        /// </summary>
        /// <param name="SearchText">Search text for filtering the nodes.</param>
        private void SearchExecute(string SearchText)
        {
            try
            {
                if (string.IsNullOrEmpty(SearchText))
                {
                    //Assign the Source if search text is empty
                    DisplaySource = Source;
                }
                else if (SearchText.Trim().Length > 0)
                {
                    //Filter the Source with Search text
                    DisplaySource = new List<TreeNode>(SearchList.Where(x => x.AccountID.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 || (x.NameOnly.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)));
                }
                // Recomputed in both branches, so the empty-state flag follows whatever
                // DisplaySource now holds.
                IsListEmpty = DisplaySource.Count == 0;
            }
            catch (Exception)
            {
                // On any failure during filtering, the full tree is shown again.
                DisplaySource = Source;
                IsListEmpty = DisplaySource.Count == 0;
            }
        }

        /// <summary>
        /// Walks the tree depth first and collects only nodes with no children, so client or group
        /// nodes that have children never appear in search results. The order follows the tree:
        /// parents first, then each child's subtree in turn.
        /// </summary>
        private void ConvertIntoSimpleList(List<TreeNode> list)
        {
            foreach (var node in list)
            {
                if (node.Children.Count == 0)
                {
                    SearchList.Add(node);
                }
                else
                {
                    ConvertIntoSimpleList(node.Children);
                }
            }
        }

        /// <summary>
        /// This method generate source collection for bind with tree view.
        /// </summary>
        private void FillList()
        {
            // Any exception is passed to TrackError, so Source may stay empty or only partly
            // built.
            try
            {
                VertexAppManager.Instance.DataBuffer.AccountsBuffer.ForEach(ClientItem =>
                {
                    TreeNode node;
                    // A positive AccountId marks an account node, which carries account flags and
                    // a "number: name" label. Otherwise the item becomes a client node labelled by
                    // name only.
                    if (ClientItem.AccountId > 0)
                    {
                        node = new TreeNode { ClientType = ClientItem.ClientType.ToString(), ClientID = ClientItem.ClientId.ToString(), Icon = "&#xE813", ParentID = ClientItem.parentId.ToString(), AccountID = ClientItem.AccountId, ClientName = ClientItem.AccountId + ": " + (ClientItem.FirstName.Trim() + " " + ClientItem.LastName.Trim()).Trim(), NameOnly = (ClientItem.FirstName.Trim() + " " + ClientItem.LastName.Trim()).Trim(), Username = ClientItem.username, AccountType = ClientItem.AccountType, IsMargin = ClientItem.MarginAccount, DemoAccount = ClientItem.DemoAccount, DontLiquidate = ClientItem.DontLiquidate, LockLiquidate = ClientItem.LockLiquidate };
                        // The currently selected account is highlighted with a grey background and
                        // fixed text colour, whatever the theme.
                        if (ClientItem.AccountId == VertexAppManager.Instance.SelectedAccount)
                        {
                            node.TextColor = Color.FromHex("#20387B");
                            node.BGColor = Color.LightGray;
                        }
                        else
                        {
                            node.BGColor = Color.Transparent;
                            //Check if application theme is light or dark
                            if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                            {
                                node.TextColor = Color.White;
                            }
                            else if (Application.Current.UserAppTheme == OSAppTheme.Light)
                            {
                                node.TextColor = Color.Black;
                            }
                            //if application theme is set to system default, then check a device requested theme
                            else if (Xamarin.Essentials.AppInfo.RequestedTheme == Xamarin.Essentials.AppTheme.Dark)
                            {
                                node.TextColor = Color.White;
                            }
                            else
                            {
                                node.TextColor = Color.Black;
                            }
                        }
                        // The demo suffix is added to the label only, so NameOnly (used by search)
                        // stays without it.
                        node.ClientName = ClientItem.IsDemo ? node.ClientName + " (Demo)" : node.ClientName;
                        AllNodes.Add(node);

                    }
                    else
                    {
                        Color tcolor;
                        //Check if application theme is light or dark
                        if (Application.Current.UserAppTheme == OSAppTheme.Dark)
                        {
                            tcolor = Color.White;
                        }
                        else if (Application.Current.UserAppTheme == OSAppTheme.Light)
                        {
                            tcolor = Color.Black;
                        }
                        //if application theme is set to system default, then check a device requested theme
                        else if (Xamarin.Essentials.AppInfo.RequestedTheme == Xamarin.Essentials.AppTheme.Dark)
                        {
                            tcolor = Color.White;
                        }
                        else
                        {
                            tcolor = Color.Black;
                        }
                        AllNodes.Add(new TreeNode { ClientType = ClientItem.ClientType.ToString(), ClientID = ClientItem.ClientId.ToString(), NameOnly = (ClientItem.FirstName.Trim() + " " + ClientItem.LastName.Trim()).Trim(), Icon = "&#xE813", ClientName = (ClientItem.FirstName.Trim() + " " + ClientItem.LastName.Trim()).Trim(), Username = ClientItem.username, ParentID = ClientItem.parentId, BGColor = Color.Transparent, TextColor = tcolor });
                    }
                });
                // The root is the first node whose ClientID equals the login client's ID. If none
                // exists, Source stays the empty list from the constructor.
                TreeNode Parent = AllNodes.FirstOrDefault(item => item.ClientID == VertexAppManager.Instance.ClientService.LoginClientID.ToString());
                if (Parent != null)
                {
                    // Source holds every node sharing the login ClientID, and each has its
                    // children attached.
                    Source = FillRecursive(AllNodes, Parent, true);
                    // When every node reports "1" as its parent, the ParentID links give no
                    // hierarchy. All other nodes are then attached directly under the root, sorted
                    // by label. Parent is the same object held in Source, so this change shows in
                    // the tree.
                    if (AllNodes.Where(x => x.ParentID == "1").Count() == AllNodes.Count())//If All Accounts Are Root Level Then force them to be child level of the root account
                    {
                        AllNodes.Where(item => item.ClientID != VertexAppManager.Instance.ClientService.LoginClientID.ToString()).ForEach(AccItem =>
                        {
                            AccItem.ParentClient = Parent;
                            AccItem.FillIcon();
                        });
                        Parent.Children = AllNodes.Where(item => item.ClientID != VertexAppManager.Instance.ClientService.LoginClientID.ToString()).OrderBy(o => o.ClientName).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                VertexAppManager.Instance.TrackError(e);
            }
        }

        /// <summary>
        /// Links flat nodes into a tree by ID matching. The first call selects the nodes whose
        /// ClientID equals PClient's and returns them as the top level. Each later call selects the
        /// nodes whose ParentID equals PClient's ClientID, points them back at PClient, and
        /// recurses into them. Example: A has ClientID "5" and B has ParentID "5", so B becomes A's
        /// child and B.ParentClient is A. Each returned level is sorted by ClientName.
        /// </summary>
        private static List<TreeNode> FillRecursive(List<TreeNode> flatObjects, TreeNode PClient, bool firstnode)
        {
            if (firstnode)
            {
                // Top-level nodes get no ParentClient. Their icons and children are set up before
                // the sorted list is returned.
                flatObjects.Where(x => x.ClientID.Equals(PClient.ClientID)).ForEach(AccItem =>
                {
                    AccItem.FillIcon();
                    AccItem.Children = FillRecursive(flatObjects, AccItem, false).ToList();
                });
                return flatObjects.Where(x => x.ClientID.Equals(PClient.ClientID)).OrderBy(o => o.ClientName).ToList();
            }
            else
            {
                flatObjects.Where(x => x.ParentID.Equals(PClient.ClientID)).ForEach(AccItem =>
                {
                    AccItem.ParentClient = PClient;
                    AccItem.FillIcon();
                    AccItem.Children = FillRecursive(flatObjects, AccItem, false).ToList();
                });
                return flatObjects.Where(x => x.ParentID.Equals(PClient.ClientID)).OrderBy(o => o.ClientName).ToList();
            }
        }

        /// <summary>
        /// Left empty: the tree is built once in the constructor from data already in the buffer.
        /// </summary>
        public override void OnCallBack()
        {
        }
    }
}
