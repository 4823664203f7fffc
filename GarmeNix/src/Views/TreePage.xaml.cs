/*
 * Shows a tree of account nodes and lets the user pick one. The constructor links the page and its
 * view model through the shared manager. On appearing, the page selects the current account's node
 * and reruns the search with an empty filter. A tap on a node with a nonzero account ID starts
 * loading that account and returns to the previous page.
 */
using Syncfusion.XForms.TreeView;
using System;
using GarmeNix.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace GarmeNix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreePage : ContentPage
    {
        public TreePage()
        {
            InitializeComponent();

            // ViewModel reads BindingContext, so it is non-null here only if InitializeComponent
            // set the binding context.
            VertexAppManager.Instance.TreeViewModel = ViewModel;
            ViewModel.TreePage = this;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

                // The first node whose AccountID matches the current account is selected; if none
                // match, the selection stays unchanged.
                foreach (var node in ViewModel.SearchList)
                { 
                    if (node.AccountID == VertexAppManager.Instance.DataBuffer.CurrentAccount.AccountId)
                    {
                        treeView.SelectedItem = node;
                        break;
                    }
                }
            
            SearchText = string.Empty;
            if (ViewModel.SearchCommand.CanExecute(null))
                ViewModel.SearchCommand.Execute("");


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SearchText = string.Empty;

        }



        public GarmeNix.ViewModels.TreeViewModel ViewModel => BindingContext as GarmeNix.ViewModels.TreeViewModel;
        public string SearchText { get => searchBar.Text; set => searchBar.Text = value; }


        void AccountDetailTapped(object sender, EventArgs e)
        {
            try
            {

                var node = (e as Xamarin.Forms.TappedEventArgs).Parameter as TreeNode;
                // Nodes with AccountID 0 are ignored, and isLoadingAccount is set before
                // SelectAccount so repeat taps are blocked while a load is pending.
                if (node.AccountID != 0 && !VertexAppManager.Instance.DataBuffer.isLoadingAccount)
                {
                    VertexAppManager.Instance.DataBuffer.isLoadingAccount = true;
                    VertexAppManager.Instance.ClientService.SelectAccount(node.AccountID);
                    this.Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }


        }



        void treeView_ItemTapped(object sender, Syncfusion.XForms.TreeView.ItemTappedEventArgs e)
        {
            try
            {
                // Follows the same path as AccountDetailTapped but takes the node from the tree
                // item's content. Any exception, including a null node, goes to TrackError.
                var node = e.Node.Content as TreeNode;

                if (node.AccountID != 0 && !VertexAppManager.Instance.DataBuffer.isLoadingAccount)
                {
                    VertexAppManager.Instance.DataBuffer.isLoadingAccount = true;
                    VertexAppManager.Instance.ClientService.SelectAccount(node.AccountID);
                    this.Navigation.PopAsync();
                }


            }
            catch (Exception ex)
            {
                VertexAppManager.Instance.TrackError(ex);
            }
        }


    }
}
