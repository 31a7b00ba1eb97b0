/*
 * Shows a dialog where the user gives a table an alias and, for any table that is not the top one,
 * picks a column from earlier tables and one from this table to equate, plus whether each side
 * keeps unmatched rows. On load, two column-type lookups start in the background; each Finish
 * method ends its call, fills its combo box and reapplies the suggested columns. The wait cursor
 * doubles as a "still loading" flag: CheckErrors does nothing until both lookups are done, then
 * validates and enables OK. Editing the alias reloads the second column list synchronously.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace AdHocQ.WinTableJoin
{
	public partial class WindowTableJoin : Window
	{
		private Int32 myId;
		private Boolean myIsTop;
		private SchemaTable mySchemaTable;
		private Connection myConnection;
		private QualifiedColumn mySuggestedColumn1;
		private QualifiedColumn mySuggestedColumn2;
		/// <summary>
		/// Called from CheckErrors with this window's id, table, alias and left qualification; a
		/// non-empty result is shown as the error.
		/// </summary>
		private CheckHandler myCheckDelegate;
		/// <summary>
		/// Given this window's Id, returns the tables whose columns fill the first combo box.
		/// </summary>
		private LhsSelectedTablesHandler myLhsSelectedTablesDelegate;
		/// <summary>
		/// Each start delegate is kept with its IAsyncResult so the matching Finish method can call
		/// EndInvoke on the same pair.
		/// </summary>
		private GetColumnTypes.StartHandler myStartColumn1Del;
		private GetColumnTypes.StartHandler myStartColumn2Del;
		private IAsyncResult myAsyncColumn1Result;
		private IAsyncResult myAsyncColumn2Result;
		/// <summary>
		/// Column-to-type maps for the two combo boxes; CheckErrors looks the selected columns up
		/// here to compare types, so each map must hold the columns its combo box lists.
		/// </summary>
		private Dictionary<QualifiedColumn, ColumnType> myColumn1sToTypes;
		private Dictionary<QualifiedColumn, ColumnType> myColumn2sToTypes;
		/// <summary>
		/// Alias the column-2 lookup started with; FinishColumn2Types compares it with the current
		/// alias.
		/// </summary>
		private String myColumn2sAlias;

		public WindowTableJoin(Int32 id, Boolean isTop, SchemaTable schemaTable, String suggestedAlias,
			QualifiedColumn suggestedColumn1, Boolean column1SideIsMatched, QualifiedColumn suggestedColumn2, Boolean column2SideIsMatched,
			Connection connection, CheckHandler checkDelegate, LhsSelectedTablesHandler lhsSelectedTablesDelegate)
		{
			this.DataContext = this; // so property accessors work

			myId = id;
			myIsTop = isTop;
			mySchemaTable = schemaTable;
			mySuggestedColumn1 = suggestedColumn1;
			mySuggestedColumn2 = suggestedColumn2;
			myConnection = connection;
			myCheckDelegate = checkDelegate;
			myLhsSelectedTablesDelegate = lhsSelectedTablesDelegate;

			this.InitializeComponent();
			
			// The wait cursor makes CheckErrors return early, so change events raised while the
			// controls are filled here do no validation until loading ends.
			this.Cursor = Cursors.Wait;

			this.TextBoxTable.Text = mySchemaTable.ToString();
			this.TextBoxAlias.Text = suggestedAlias;

			this.RadioButtonMatched1.IsChecked = column1SideIsMatched;
			this.RadioButtonAllRows1.IsChecked = !column1SideIsMatched;

			this.RadioButtonMatched2.IsChecked = column2SideIsMatched;
			this.RadioButtonAllRows2.IsChecked = !column2SideIsMatched;

			if (isTop)
			{
				this.TextBlockInfo.Text = "Here you give an alias to your table.";
				this.Height = 310d;
			}
			else
			{
				this.TextBlockInfo.Text = "Here you give an alias to your table, and specify how a column from this table equates to a column from one of the previous tables.";
			}
		}

		// Properties

		public String TableAlias
		{
			get
			{
				return TextBoxAlias.Text;
			}
		}
		
		public Int32 Id
		{
			get
			{
				return myId;
			}
		}

		public QualifiedColumn Column1
		{
			get
			{
				return (QualifiedColumn)ComboBoxColumn1.SelectedValue;
			}
		}

		public QualifiedColumn Column2
		{
			get
			{
				return (QualifiedColumn)ComboBoxColumn2.SelectedValue;
			}
		}

		public Boolean Column1SideIsMatched
		{
			get
			{
				return RadioButtonMatched1.IsChecked ?? false;
			}
		}

		public Boolean Column2SideIsMatched
		{
			get
			{
				return RadioButtonMatched2.IsChecked ?? false;
			}
		}

		public Visibility JoinVisibility
		{
			get
			{
				return myIsTop ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		// Methods

		public void FinishColumn1Types(Dictionary<QualifiedColumn, ColumnType> columnsToTypes, String exceptionMessage)
		{
			// EndInvoke waits for the call to complete, so this side's IsCompleted is true when
			// ReadyCursorIfFinished tests both. If the other lookup is still running, the cursor
			// stays Wait and CheckErrors below returns early, so only the second Finish call to
			// arrive does the full check.
			myStartColumn1Del.EndInvoke(myAsyncColumn1Result);
			ReadyCursorIfFinished();

			if (!String.IsNullOrEmpty(exceptionMessage))
			{
				TextBlockFeedback.Text = exceptionMessage;
				BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
			}
			else
			{
				myColumn1sToTypes = columnsToTypes;

				foreach (QualifiedColumn column in columnsToTypes.Keys)
				{
					ComboBoxColumn1.Items.Add(column);
				}

				// Suggestions are reapplied after each list arrives because the helper chooses
				// from the combo boxes' current items, which grow as each lookup finishes.
				lock (mySuggestedColumn1)
				{
					ChooseSuggestedColumns();
				}

				CheckErrors();
			}
		}

		public void FinishColumn2Types(Dictionary<QualifiedColumn, ColumnType> columnsToTypes, String exceptionMessage)
		{
			myStartColumn2Del.EndInvoke(myAsyncColumn2Result);
			ReadyCursorIfFinished();

			if (!String.IsNullOrEmpty(exceptionMessage))
			{
				TextBlockFeedback.Text = exceptionMessage;
				BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
			}
			else
			{
				// An alias edited while this lookup ran has already refilled the combo and the map
				// in TextBoxAlias_TextChanged, so this result for the older alias is dropped.
				if (TableAlias == myColumn2sAlias)
				{
					myColumn2sToTypes = columnsToTypes;

					ComboBoxColumn2.Items.Clear();
					foreach (QualifiedColumn column in columnsToTypes.Keys)
					{
						ComboBoxColumn2.Items.Add(column);
					}
				}

				lock (mySuggestedColumn1)
				{
					ChooseSuggestedColumns();
				}

				CheckErrors();
			}
		}

		// Events

		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
			// Only a joined table has join columns to load; the top table has nothing to wait for,
			// so the cursor is reset at once and the check runs directly.
			if (!myIsTop)
			{
				Cursor = Cursors.Wait;

				ComboBoxColumn1.Items.Clear();
				GetColumnTypes.FinishHandler finish1 = new GetColumnTypes.FinishHandler(FinishColumn1Types);
				GetColumnTypes.DelegatedColumnTypes stateObject1 = new GetColumnTypes.DelegatedColumnTypes(Dispatcher, finish1, myConnection);
				myStartColumn1Del = new GetColumnTypes.StartHandler(stateObject1.Start);
				// BeginInvoke runs Start on a pool thread; the left side is the list of tables the
				// delegate returns for this window's Id.
				myAsyncColumn1Result = myStartColumn1Del.BeginInvoke(myLhsSelectedTablesDelegate(Id), null, null);
	
				ComboBoxColumn2.Items.Clear();
				GetColumnTypes.FinishHandler finish2 = new GetColumnTypes.FinishHandler(FinishColumn2Types);
				GetColumnTypes.DelegatedColumnTypes stateObject2 = new GetColumnTypes.DelegatedColumnTypes(Dispatcher, finish2, myConnection);
				myStartColumn2Del = new GetColumnTypes.StartHandler(stateObject2.Start);
				// Recorded before starting so that a later alias edit can be recognised when this
				// result arrives.
				myColumn2sAlias = TableAlias;
				List<SelectedTable> rightHandSide = new List<SelectedTable> { new SelectedTable(mySchemaTable, TableAlias) };
				myAsyncColumn2Result = myStartColumn2Del.BeginInvoke(rightHandSide.AsReadOnly(), null, null);
			}
			else
			{
				Cursor = Cursors.Arrow;

				CheckErrors();
			}
		}

		private void ChooseSuggestedColumns()
		{
			List<QualifiedColumn> columns1 = new List<QualifiedColumn>();
			// Items are copied into lists because the helper takes read-only lists; the pair it
			// returns replaces both selections.
			for (Int32 index = 0; index < ComboBoxColumn1.Items.Count; index++)
			{
				columns1.Add((QualifiedColumn)ComboBoxColumn1.Items[index]);
			}

			List<QualifiedColumn> columns2 = new List<QualifiedColumn>();
			for (Int32 index = 0; index < ComboBoxColumn2.Items.Count; index++)
			{
				columns2.Add((QualifiedColumn)ComboBoxColumn2.Items[index]);
			}

			SuggestedJoinColumns suggestions = WindowTableJoinHelper.ChooseSuggestedColumns(
				columns1.AsReadOnly(), columns2.AsReadOnly(), mySuggestedColumn1, mySuggestedColumn2);
			ComboBoxColumn1.SelectedValue = suggestions.Column1;
			ComboBoxColumn2.SelectedValue = suggestions.Column2;
		}

		private void ReadyCursorIfFinished()
		{
			// Both results are set only in Window_Loaded's non-top path, the only path that starts
			// the lookups and so leads here.
			if ((myAsyncColumn1Result.IsCompleted) && (myAsyncColumn2Result.IsCompleted))
			{
				Cursor = Cursors.Arrow;
			}
		}

		private void TextBoxAlias_TextChanged(Object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			// Refresh RHS column combo

			Int32 oldSelectedIndex = ComboBoxColumn2.SelectedIndex;

			// ColumnTypes runs synchronously here, so each edit queries the connection for this
			// table under the new alias; on an ExternalException the old list and map stay in
			// place and OK is disabled.
			Dictionary<QualifiedColumn, ColumnType> columns2sToTypes;
			try
			{
				columns2sToTypes = myConnection.ColumnTypes(new SelectedTable(mySchemaTable, TableAlias));
			}
			catch (ExternalException ex)
			{
				TextBlockFeedback.Text = ex.Message;
				BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
				ButtonOkay.IsEnabled = false;
				return;
			}

			ComboBoxColumn2.Items.Clear();
			myColumn2sToTypes = columns2sToTypes;
			foreach (QualifiedColumn column in columns2sToTypes.Keys)
			{
				ComboBoxColumn2.Items.Add(column);
			}

			// The old position is restored rather than the old item, since the combo now holds the
			// new lookup's items. For example, index 3 with 5 new items reselects the fourth; with
			// 2 items nothing is selected; an old index of -1 passes the test and leaves none
			// selected.
			if (ComboBoxColumn2.Items.Count > oldSelectedIndex)
			{
				ComboBoxColumn2.SelectedIndex = oldSelectedIndex;
			}

			CheckErrors();
		}

		private void ComboBoxColumn1_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			CheckErrors();
		}

		private void RadioButtonMatched1_Checked(Object sender, RoutedEventArgs e)
		{
			CheckErrors();
		}

		private void RadioButtonAllRows1_Checked(Object sender, RoutedEventArgs e)
		{
			CheckErrors();
		}

		private void ComboBoxColumn2_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			CheckErrors();
		}

		private void RadioButtonMatched2_Checked(Object sender, RoutedEventArgs e)
		{
			CheckErrors();
		}

		private void RadioButtonAllRows2_Checked(Object sender, RoutedEventArgs e)
		{
			CheckErrors();
		}

		private void CheckErrors()
		{
			// Guard clauses

			if (!IsActive)
			{
				return;
			}

			// Wait still set means a lookup is pending and the column lists or maps may be
			// incomplete.
			if (Cursor == Cursors.Wait)
			{
				return;
			}

			// The named elements below are used unconditionally, so the method stops if the
			// feedback block isn't assigned yet.
			if (TextBlockFeedback == null)
			{
				return;
			}

			// Don't need to catch exceptions, because we know all those values have
			// previously been checked and returned valid

			QualifiedColumn leftColumn = (QualifiedColumn)ComboBoxColumn1.SelectedValue;
			// Qualifications fall back to empty when no column is chosen or it carries none, so
			// the join sentences below can still be built.
			String leftQualification = String.Empty;
			if ((leftColumn != null) && (leftColumn.HasQualification))
			{
				leftQualification = leftColumn.Qualification;
			}

			QualifiedColumn rightColumn = (QualifiedColumn)ComboBoxColumn2.SelectedValue;
			String rightQualification = String.Empty;
			if ((rightColumn != null) && (rightColumn.HasQualification))
			{
				rightQualification = rightColumn.Qualification;
			}

			if (JoinVisibility == Visibility.Visible)
			{
				// Each radio pair sets whether that side keeps unmatched rows; both sentences are
				// rebuilt on every check so they follow the current choice and qualifications.
				if (RadioButtonMatched1.IsChecked ?? false)
				{
					TextBlockJoin1.Text = "Only include rows from " + leftQualification + " that match rows from " + rightQualification + ".";
				}
				else
				{
					TextBlockJoin1.Text = "Include all rows from " + leftQualification + ", even if they don't match rows from " + rightQualification +
						" (where there are no rows in " + rightQualification + ", the results will show nulls).";
				}

				if (RadioButtonMatched2.IsChecked ?? false)
				{
					TextBlockJoin2.Text = "Only include rows from " + rightQualification + " that match rows from " + leftQualification + ".";
				}
				else
				{
					TextBlockJoin2.Text = "Include all rows from " + rightQualification + ", even if they don't match rows from " + leftQualification +
						" (where there are no rows in " + leftQualification + ", the results will show nulls).";
				}
			}

			// Check

			String checkResult = myCheckDelegate(Id, mySchemaTable, TableAlias, leftQualification, myIsTop);
			// The first failing test wins, in this order: the external check, then missing
			// columns, then a type mismatch. Each one disables OK and stops.
			if (!String.IsNullOrEmpty(checkResult))
			{
				TextBlockFeedback.Text = checkResult;
				BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
				ButtonOkay.IsEnabled = false;
				return;
			}
			else if ((JoinVisibility == Visibility.Visible) &&
				((leftColumn == null) || (rightColumn == null)))
			{
				TextBlockFeedback.Text = "Please select the columns";
				BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
				ButtonOkay.IsEnabled = false;
				return;
			}
			else if (JoinVisibility == Visibility.Visible)
			{
				// Each combo box is filled from its map's keys when that map is set, so a selected
				// column is a key here. For example, an integer column on the left and a text
				// column on the right gives the different-types message naming both.
				ColumnType leftColumnType = myColumn1sToTypes[leftColumn];
				ColumnType rightColumnType = myColumn2sToTypes[rightColumn];

				if (leftColumnType != rightColumnType)
				{
					TextBlockFeedback.Text = "The two columns are of different types - " +
						leftColumn + " is a " + QueryCondition.ColumnTypeToString(leftColumnType) +
						", but " + rightColumn + " is a " + QueryCondition.ColumnTypeToString(rightColumnType) + ".";
					BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
					ButtonOkay.IsEnabled = false;
					return;
				}
			}

			// Feedback if no errors

			TextBlockFeedback.Text = "Click OK when ready.";

			BorderFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
			ButtonOkay.IsEnabled = true;
		}

		private void ButtonOkay_Click(Object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the dialog and makes ShowDialog return true; the caller
			// can then read TableAlias, Column1, Column2 and the two matched flags.
			DialogResult = true;
		}

		private void ButtonCancel_Click(Object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
