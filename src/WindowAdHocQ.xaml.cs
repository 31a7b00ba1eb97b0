using System;
using System.Windows;
using System.Windows.Input;

namespace AdHocQ
{
    /// <summary>
    /// Interaction logic for WindowAdHocQ.xaml
    /// </summary>
    public partial class
        WindowAdHocQ
    {
        #region private fields

        private Connection myConnection;
        private Query myQuery;
        #endregion

        public
            WindowAdHocQ ()
        {
            myConnection = new Connection ();
            myQuery = new Query ();
            InitializeComponent ();
            // The window is not yet visible here, so the resize step inside returns early; page
            // sizes are first set when SizeChanged fires after the window is shown.
            ReloadAndShowPage (NavigationPage.AskConnection);
        }
        
        #region public fields

        public Connection
            TheConnection
        {
            // There is no setter, so the same Connection instance is kept for the life of the
            // window.
            get { return myConnection; }
        }
        
        public Query
            TheQuery
        {
            get { return myQuery; }
            // Replaces the query object that the pages use.
            set { myQuery=value; }
        }
        #endregion
        

        #region Public Controller functions for User GUI events

        public void
            WaitingCursor ()
        {
            this.Cursor = Cursors.Wait;
        }
        
        public void
            ReadyCursor ()
        {
            this.Cursor = Cursors.Arrow;
        }
        
        public void
            HideVersionInfo ()
        {
            ControlVersionInfo.Visibility = Visibility.Hidden;
            ButtonAbout.Visibility = Visibility.Visible;
            // The top line now holds the About button instead of the version text, so the height
            // left for the pages changes and must be recomputed.
            ChangeControlSizes ();
        }
        #endregion
        

        #region Controller functions called by GUI controls

        public void
            ReloadAndShowPage (NavigationPage page)
        {
            // Reload comes before the visibility change, and sizing comes last, because
            // ChangeControlSizes works from the visibility and layout set by the earlier steps.
            Reload (page);
            ShowOnly (page);
            ChangeControlSizes ();
        }
        
        public void
            UpdatePreviousQueries (string queryLocation)
        {
            ControlAskQuery.UpdatePreviousQueries (queryLocation);
        }
        #endregion
        

        #region Private Functions

        /// <summary>
        /// This recalculates sizes of controls IF THEY ARE VISIBLE.
        /// It should be called each time any Loaded, Size_Changed,
        /// or reload event occurs.
        /// Some control need to know how tall or wide the PARENT is,
        /// some need to resize their contents.
        /// The only simple and robust way is to avoid nested circular
        /// dependencies and just set widths and heights of controls.
        /// 
        /// We attempt to handle all sizes here based on knowledge of
        /// the user interface.
        /// </summary>
        public void
            ChangeControlSizes ()
        {

            // if the form is hidden, we do not do any of this.
            // also we don't know the window width.
            if ( ! IsVisible ) {
                return;
            }


            // total up the height space consumed by the version
            // string or the About button, if either is visible.
            // This counts the ACTUAL height if the control is
            // visible or has ever been visible as a non-zero value.
            // Hidden controls and GUI controls that are initially
            // hidden have zero height for their ActualHeight.
            // The dimensions for About ARE specified in the XML.
            // These are the actual controls that WindowAdHocQ contains.
            double wHeight = this.ActualHeight;
            double actualHeightCaptionLine;
            double actualHeightAbout;
            if ( ControlVersionInfo.Visibility == Visibility.Visible ) {
                // Fallback height, used only while the version control has never been laid out and
                // still reports an ActualHeight of zero.
                actualHeightCaptionLine = 86;
                if ( ControlVersionInfo.ActualHeight != 0 ) {
                    actualHeightCaptionLine = ControlVersionInfo.ActualHeight;
                }
                wHeight = this.ActualHeight - actualHeightCaptionLine;
            }
            else if ( ButtonAbout.Visibility == Visibility.Visible ) {
                // Fallback that matches the Height of 22 given to ButtonAbout in the XAML, used
                // until the button has an ActualHeight.
                actualHeightAbout = 22;
                if ( ButtonAbout.ActualHeight != 0 ) {
                    actualHeightAbout = ButtonAbout.ActualHeight;
                }
                wHeight = this.ActualHeight - actualHeightAbout;
            }


            // we are assuming the sub-space that contains our user
            // controls has an identical outer left margin as for the
            // version line with program name and date.
            // We subtract that margin (times 2) from the height.
            Point where = ControlAskConnection.TranslatePoint ( new Point ( 0, 0 ), this );
            double leftMarginCaption = where.X;
            wHeight = wHeight - ( leftMarginCaption * 2 );


            // get the actual width of the entire form minus our
            // estimate of the margin.
            double actualWidthForm = this.ActualWidth - 60;
            if ( ControlVersionInfo.Visibility == Visibility.Visible &&
                actualWidthForm < ControlVersionInfo.MinWidth ) {
                actualWidthForm = ControlVersionInfo.MinWidth;
            }


            // set the actual width of each sub-control EXCEPT
            // for the RESULTS area, which has multiple grids.
            ControlAskConnection.ChangeSize ( actualWidthForm );
            ControlAskQuery.ChangeSize ( actualWidthForm );
            ControlAskTables.ChangeSize ( actualWidthForm );
            // Only the aliases, select and results pages also receive the height; the other pages
            // are sized by width alone.
            ControlAskAliases.ChangeSize ( actualWidthForm, wHeight );
            ControlAskConditions.ChangeSize ( actualWidthForm );
            ControlAskSelect.ChangeSize ( actualWidthForm, wHeight );
            ControlAskAggregate.ChangeSize ( actualWidthForm );
            ControlAskOrder.ChangeSize ( actualWidthForm );

            // Pass width and height to the Results control since it
            // has multiple grids, and they need more work.
            ControlResults.ChangeSize ( actualWidthForm, wHeight );
        }
        
        static Visibility
            CalcVisibility (NavigationPage testPage, NavigationPage visiblePage)
        {
            if ( testPage == visiblePage ) {
                return Visibility.Visible;
            }
            // Collapsed rather than Hidden, so the pages that are not shown take no room in the
            // StackPanel.
            return Visibility.Collapsed;
        }
        

        #region Event Handlers

        private void
            Window_SizeChanged (object sender, System.Windows.SizeChangedEventArgs e)
        {
            ChangeControlSizes ();
        }
        
        private void
            ButtonAbout_Click (object sender, RoutedEventArgs e)
        {
            ControlVersionInfo.Visibility = Visibility.Visible;
            ButtonAbout.Visibility = Visibility.Hidden;
            // The version text replaces the About button, so the space left for the pages is
            // recomputed.
            ChangeControlSizes ();
        }
        #endregion
        

        private void
            Reload (NavigationPage page)
        {
            switch ( page ) {
            case NavigationPage.AskConnection:
                ControlAskConnection.Reload ();
                break;
            case NavigationPage.AskQuery:
                ControlAskQuery.Reload ();
                break;
            case NavigationPage.AskTables:
                ControlAskTables.Reload ();
                break;
            case NavigationPage.AskAliases:
                ControlAskAliases.Reload ();
                break;
            case NavigationPage.AskConditions:
                ControlAskConditions.Reload ();
                break;
            case NavigationPage.AskSelect:
                ControlAskSelect.Reload ();
                break;
            case NavigationPage.AskAggregate:
                ControlAskAggregate.Reload ();
                break;
            case NavigationPage.AskOrder:
                ControlAskOrder.Reload ();
                break;
            case NavigationPage.Results:
                ControlResults.Reload ();
                break;
            default:
                // Reached only for a NavigationPage value with no case above, such as an integer
                // cast to the enum.
                throw new System.InvalidOperationException ( "Unknown page " + page );
            }
        }
        
        private void
            ShowOnly (NavigationPage page)
        {
            ControlAskConnection.Visibility = CalcVisibility ( NavigationPage.AskConnection, page );
            ControlAskQuery.Visibility = CalcVisibility ( NavigationPage.AskQuery, page );
            ControlAskTables.Visibility = CalcVisibility ( NavigationPage.AskTables, page );
            ControlAskAliases.Visibility = CalcVisibility ( NavigationPage.AskAliases, page );
            ControlAskConditions.Visibility = CalcVisibility ( NavigationPage.AskConditions, page );
            ControlAskSelect.Visibility = CalcVisibility ( NavigationPage.AskSelect, page );
            ControlAskAggregate.Visibility = CalcVisibility ( NavigationPage.AskAggregate, page );
            ControlAskOrder.Visibility = CalcVisibility ( NavigationPage.AskOrder, page );
            ControlResults.Visibility = CalcVisibility ( NavigationPage.Results, page );
        }
        #endregion
    }
}
