/*
 * Builds a horizontal page-navigation bar with first, previous, next and last buttons,
 * current-page and page-count labels, and a progress line that starts collapsed.
 * InitializeComponent creates the tree, and FindPresenters then caches the named children in the
 * fields; in design mode that lookup is skipped, so the fields stay null. BindController attaches
 * an IPageController, subscribes to its index and count events, and refreshes the labels on the UI
 * thread through UiSafeInvoker. Each button computes a target index, and GotoPage clamps it and
 * writes it back to the controller. IsLocked and IsStatusVisible only change texts and visibility,
 * and they need the cached fields to be set.
 */
using System;
using System.Runtime.CompilerServices;
using CPF;
using CPF.Animation;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using CPF.Input;
using CPF.Linq;
using CPF.Shapes;
using CPF.Styling;
using CPF.Threading;
using CPF.Translation;
using SOLTADEX.Cpf;
using SOLTADEX.Cpf.Modules.ReaderService.SubModules;
using ESBasic.Widget;
using Imaging;

namespace PageNavigation
{
    [DesignerLoadStyle("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    internal class PageNavigator : Control
    {
        /// <summary>
        /// Set only by BindController; every click and every refresh dereferences it, so the
        /// controller must be bound before the bar is used.
        /// </summary>
        IPageController thePageController;
        StackPanel stackPanel;

        /// <summary>
        /// In the shown code this flag only picks texts (info label, tooltips, progress prefix);
        /// navigation itself behaves the same either way.
        /// </summary>
        bool isLocked = false;
        bool isStatusVisible = false;

        Button btnPreviousPage;
        Button btnNextPage;
        Button btnFirstPage;
        Button btnLastPage;

        TextBlock lblInfo;
        TextBlock lblCurrentPage;
        TextBlock lblPageCount;
        TextBlock lblPlayingProcess;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            MarginRight = 0f;
            Size = SizeField.Fill;
            Background = Color.White;
            Children.Add(new StackPanel
            {
                Name = nameof(stackPanel),
                PresenterFor = this,
                MarginRight = 0f,
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new Button
                    {
                        Name=nameof(btnFirstPage),
                        PresenterFor=this,
                        Classes="PrevPageButton",
                        Margin="12,0,12,0",
                        Content=new Picture{ Stretch=Stretch.UniformToFill,Source=nameof(DesktopReaderMR.first_page)},
                        Commands={{nameof(Button.Click),(o,e)=>FirstPageButton_Click()}}
                    },
                    new Button
                    {
                        Name=nameof(btnPreviousPage),
                        PresenterFor=this,
                        Classes="PrevPageButton",
                        Margin="12,0,12,0",
                        Content=new Picture{ Stretch=Stretch.UniformToFill,Source=nameof(DesktopReaderMR.navigate_before_black_24dp)},
                        Commands={{nameof(Button.Click),(o,e)=>PrevPageButton_Click()}}
                    },
                    new TextBlock
                    {
                        VerticalAlignment=VerticalAlignment.Center,
                        Name=nameof(lblInfo),
                        PresenterFor=this,
                        Margin="3,0,3,3"
                    },
                    new TextBlock
                    {
                        VerticalAlignment=VerticalAlignment.Center,
                        Name=nameof(lblCurrentPage),
                        PresenterFor=this,
                        Margin="12,0,3,3"
                    },
                    new TextBlock
                    {
                        VerticalAlignment=VerticalAlignment.Center,
                        Name=nameof(lblPageCount),
                        PresenterFor=this,
                        Margin="3,0,3,3"
                    },
                    new TextBlock
                    {
                        VerticalAlignment=VerticalAlignment.Center,
                        Name=nameof(lblPlayingProcess),
                        PresenterFor=this,
                        Margin="3,0,3,3",
                        Visibility=Visibility.Collapsed
                    },
                    new Button
                    {
                        Name=nameof(btnNextPage),
                        PresenterFor=this,
                        Classes="PrevPageButton",
                        Margin="12,0,12,0",
                        Content=new Picture{ Stretch=Stretch.UniformToFill,Source=nameof(DesktopReaderMR.navigate_next_black_24dp)},
                        Commands={{nameof(Button.Click),(o,e)=>NextPageButton_Click()}}
                    },
                    new Button
                    {
                        Name=nameof(btnLastPage),
                        PresenterFor=this,
                        Classes="PrevPageButton",
                        Margin="12,0,12,0",
                        Content=new Picture{ Stretch=Stretch.UniformToFill,Source=nameof(DesktopReaderMR.last_page)},
                        Commands={{nameof(Button.Click),(o,e)=>LastPageButton_Click()}}
                    },
                }
            });

            if (DesignMode)
                return;

            FindPresenters();
        }

        /// <summary>
        /// Each name matches the one given in InitializeComponent through nameof, so renaming a
        /// field changes the name in both places together.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindPresenters()
        {
            this.stackPanel = FindPresenterByName<StackPanel>(nameof(stackPanel));
            this.btnFirstPage = FindPresenterByName<Button>(nameof(btnFirstPage));
            this.btnPreviousPage = FindPresenterByName<Button>(nameof(btnPreviousPage));
            this.lblInfo = FindPresenterByName<TextBlock>(nameof(lblInfo));
            this.lblCurrentPage = FindPresenterByName<TextBlock>(nameof(lblCurrentPage));
            this.lblPageCount = FindPresenterByName<TextBlock>(nameof(lblPageCount));
            this.lblPlayingProcess = FindPresenterByName<TextBlock>(nameof(lblPlayingProcess));
            this.btnNextPage = FindPresenterByName<Button>(nameof(btnNextPage));
            this.btnLastPage = FindPresenterByName<Button>(nameof(btnLastPage));
        }

        public bool IsLocked
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isLocked;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Every set reapplies all texts, even when the value is unchanged; BindController
                // relies on this by assigning the current value to itself.
                this.isLocked = value;
                lblInfo.Text = isLocked ? Locale.STR_LBL_CONTINUOUS : Locale.STR_LBL_CURRENT_PAGE;
                btnPreviousPage.ToolTip = isLocked ? Locale.STR_BTN_FIRST_PAGE : Locale.STR_BTN_PREVIOUS_PAGE;
                btnNextPage.ToolTip = isLocked ? Locale.STR_BTN_LAST_PAGE : Locale.STR_BTN_NEXT_PAGE;
                btnFirstPage.ToolTip = Locale.STR_BTN_BEFORE_FIRST_PAGE;
                btnLastPage.ToolTip = Locale.STR_BTN_AFTER_LAST_PAGE;
            }
        }

        public bool IsStatusVisible
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isStatusVisible;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.isStatusVisible = value;
                // The progress line and the other panel items always take opposite visibility.
                lblPlayingProcess.Visibility = ControlExtensions.ToVisibility(value);
                // The comparison is by reference, so all seven other children (buttons and labels)
                // get the inverse of the progress line's visibility.
                foreach (var child in stackPanel.Children)
                    if (child != lblPlayingProcess)
                        child.Visibility = ControlExtensions.ToVisibility(!value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BindController(IPageController pageController)
        {
            thePageController = pageController;

            // Both events lead to the same full refresh of all three labels.
            thePageController.CurrentPageIndexChanged += OnPageController_CurrentPageChanged;
            thePageController.PageCountChanged += OnPageController_PageCountChanged;

            UpdatePresenterByPageController();
            // Reapplies the lock-dependent label and tooltip texts now that a controller is bound.
            IsLocked = isLocked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdatePresenterByPageController()
        {
            UiSafeInvoker.ActionOnUI(InnerUpdatePresenterByPageController);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InnerUpdatePresenterByPageController()
        {
            // The controller index is zero-based and the label is one-based: index 4 shows "5".
            lblCurrentPage.Text = (thePageController.CurrentPageIndex + 1).ToString();
            lblPageCount.Text = string.Format(Locale.STR_LBL_MAX_PAGES, thePageController.PageCount);
            // For example, when unlocked at index 2 of 10 pages, this shows the page prefix
            // followed by "3 / 10".
            lblPlayingProcess.Text = string.Format("{0} {1} / {2}", isLocked ? Locale.STR_LBL_PLAYING : Locale.STR_LBL_PAGE, thePageController.CurrentPageIndex + 1, thePageController.PageCount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPageController_PageCountChanged()
        {
            UpdatePresenterByPageController();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPageController_CurrentPageChanged()
        {
            UpdatePresenterByPageController();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FirstPageButton_Click()
        {
            GotoPage(0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrevPageButton_Click()
        {
            // No bound check here: at index 0 this passes -1, and GotoPage lifts it to 0.
            GotoPage(thePageController.CurrentPageIndex - 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NextPageButton_Click()
        {
            GotoPage(thePageController.CurrentPageIndex + 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LastPageButton_Click()
        {
            // With a PageCount of 0 this passes -1, and GotoPage turns it into 0.
            GotoPage(thePageController.PageCount - 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PageNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Keys.Return)
            {
                try
                {
                    int pageNO = 1;
                    // TryParse writes 0 on failure, which replaces the initial 1, so non-numeric
                    // text becomes GotoPage(-1) and then the first page.
                    int.TryParse(lblCurrentPage.Text, out pageNO);
                    GotoPage(pageNO - 1);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GotoPage(int newPageIndex)
        {
            // int.MaxValue skips both clamps and the same-page check and goes to the controller
            // unchanged.
            if (newPageIndex != int.MaxValue)
            {
                // The upper clamp runs before the lower one: with 10 pages, 12 becomes 9; with 0
                // pages, the index first becomes -1 and the next check raises it to 0.
                if ((newPageIndex + 1) > thePageController.PageCount)
                    newPageIndex = thePageController.PageCount - 1;
                if (newPageIndex < 0)
                    newPageIndex = 0;
                if (thePageController.CurrentPageIndex == newPageIndex)
                {
                    // When nothing changes, this rewrites the label with the clamped page, so text
                    // that is out of range is replaced by the real page number.
                    lblCurrentPage.Text = (newPageIndex + 1).ToString();
                    return;
                }
            }
            // The wait cursor is shown during the controller assignment and the refresh, and the
            // arrow cursor is restored afterwards.
            this.Cursor = Cursors.Wait;
            thePageController.CurrentPageIndex = newPageIndex;
            UpdatePresenterByPageController();
            this.Cursor = Cursors.Arrow;
        }
    }
}
