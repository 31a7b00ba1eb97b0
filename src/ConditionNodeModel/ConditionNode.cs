/*
 * Wraps a tree of QueryCondition objects as bindable tree nodes for a WPF view. Each node exposes
 * a symbol, a label, colours, expansion and selection state, and a context menu. The public
 * constructor recurses over a group condition's children, then appends placeholder nodes that
 * offer creating a new single condition or a nested group. Menu clicks pass the node to the
 * create, edit or delete handler given at construction, and the same handlers are shared down the
 * whole tree. Owners set Condition or call OnValidityChanged so that bound properties are raised
 * again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace AdHocQ.ConditionNodeModel
{
	public class ConditionNode : INotifyPropertyChanged
	{
		private readonly ObservableCollection<ConditionNode> myChildNodes;
		private readonly ConditionNode myParentNode;
		/// <summary>
		/// Set only on placeholder nodes, where myCondition stays null; it tells which kind of
		/// condition the Create menu adds.
		/// </summary>
		private readonly ConditionKind myNewKind;
		private QueryCondition myCondition;
		private bool myIsExpanded;
		private bool myIsSelected;

        private readonly string myDatabaseType;

        private ContextMenu myContextMenu;
		private bool myIsCreatable;
		private bool myIsEditable;
		private bool myIsDeletable;
		private readonly CreateHandler myCreateNodeDelegate;
		private readonly EditHandler myEditNodeDelegate;
		private readonly DeleteHandler myDeleteNodeDelegate;


        /// <summary>
        /// Builds the node for an existing condition and, for And or Or groups, its whole subtree,
        /// passing the same database type and handlers to every descendant; nodes start expanded.
        /// </summary>
        public ConditionNode(QueryCondition condition, ConditionNode parentNode, string databaseType, CreateHandler createNodeDelegate, EditHandler editNodeDelegate, DeleteHandler deleteNodeDelegate)
		{
			myCondition = condition;
			myParentNode = parentNode;
 
            myDatabaseType = databaseType;

			myCreateNodeDelegate = createNodeDelegate;
			myEditNodeDelegate = editNodeDelegate;
			myDeleteNodeDelegate = deleteNodeDelegate;

			myIsExpanded = true;

			if (condition.TheKind != ConditionKind.Single)
			{
				// Children from the model come first, so the placeholders always sit at the end of
				// each group's list.
				myChildNodes = new ObservableCollection<ConditionNode>(myCondition.Children.Select(child => new ConditionNode(child, this, databaseType, createNodeDelegate, editNodeDelegate, deleteNodeDelegate)).ToList());

				// Each group gets a placeholder for a new single condition plus one for a nested
				// group of the other kind, e.g. an And group offers a new Or group, so nesting
				// alternates between And and Or.
				myChildNodes.Add(new ConditionNode(ConditionKind.Single, this, createNodeDelegate));
				if (myCondition.TheKind == ConditionKind.And) myChildNodes.Add(new ConditionNode(ConditionKind.Or, this, createNodeDelegate));
				else if (myCondition.TheKind == ConditionKind.Or) myChildNodes.Add(new ConditionNode(ConditionKind.And, this, createNodeDelegate));

				// The root group has no parent, so it gets no menu and cannot be deleted.
				if (myParentNode != null)
				{
					myIsDeletable = true;

					var deleteMenu = new MenuItem();
					deleteMenu.Header = "Delete...";
					deleteMenu.Click += DeleteClick;

					myContextMenu = new ContextMenu();
					myContextMenu.Items.Add(deleteMenu);
				}
			}
			else
			{
				// Single conditions are leaves with an empty child list, and unlike groups they
				// can be edited as well as deleted.
				myChildNodes = new ObservableCollection<ConditionNode>();

				myIsEditable = true;
				myIsDeletable = true;

				var editMenu = new MenuItem();
				var deleteMenu = new MenuItem();

				editMenu.Header = "Edit...";
				editMenu.Click += EditClick;

				deleteMenu.Header = "Delete...";
				deleteMenu.Click += DeleteClick;

				myContextMenu = new ContextMenu();
				myContextMenu.Items.Add(editMenu);
				myContextMenu.Items.Add(deleteMenu);
			}
		}

		/// <summary>
		/// Placeholder node with no condition and no database type, only a Create menu; the create
		/// handler can read NewKind and ParentNode to decide what to add and where.
		/// </summary>
		private ConditionNode(ConditionKind newKind, ConditionNode parentNode, CreateHandler createNodeDelegate)
		{
			myNewKind = newKind;
			myParentNode = parentNode;

			myCreateNodeDelegate = createNodeDelegate;

			myIsCreatable = true;

			var createMenu = new MenuItem();
			createMenu.Header = "Create...";
			createMenu.Click += CreateClick;

			myContextMenu = new ContextMenu();
			myContextMenu.Items.Add(createMenu);
		}


		public event PropertyChangedEventHandler PropertyChanged;


		public ObservableCollection<ConditionNode> ChildNodes { get { return myChildNodes; } }

        public ConditionNode ParentNode { get { return myParentNode; } }
        public ConditionKind NewKind { get { return myNewKind; } }

        public QueryCondition Condition 
		{ 
			get { return myCondition; } 
			set 
			{
				// Only a node already holding a Single condition may take a new one, so group
				// nodes and placeholders keep what they were built with.
				if (myCondition == null || myCondition.TheKind != ConditionKind.Single) throw new InvalidOperationException("Can only set Condition if replacing existing single Condition");
				myCondition = value;
				OnPropertyChanged("LabelContent");
			}
		}

        /// <summary>
        /// Shows how this node joins its siblings: "+" under an And parent, "|" under an Or parent,
        /// and nothing at the root.
        /// </summary>
        public string SymbolContent
		{
            get 
			{
                if (myParentNode == null) return String.Empty;

				// The parent's condition is always set here, because only nodes built from a group
				// condition ever get children.
				if (myParentNode.myCondition.TheKind == ConditionKind.And) return "+";
                else if (myParentNode.myCondition.TheKind == ConditionKind.Or) return "|";

                throw new InvalidOperationException("Could not determine symbol content");
            }
        }

        public string SymbolColor
		{
            get 
			{
                if (myParentNode == null) return "White";

				if (myParentNode.myCondition.TheKind == ConditionKind.And) return "Crimson";
                else if (myParentNode.myCondition.TheKind == ConditionKind.Or) return "Lime";

				throw new InvalidOperationException("Could not determine symbol colour");
            }
        }

		public string LabelContent
		{
			get
			{
				// Placeholders end in "..." and group headers in ":"; a single condition shows its
				// SQL text for the stored database type, with underscores doubled so WPF does not
				// read them as access-key markers, e.g. first_name becomes first__name and
				// displays as first_name.
				if (myCondition == null && myNewKind == ConditionKind.And) return "All of these...";
				else if (myCondition == null && myNewKind == ConditionKind.Or) return "Any of these...";
				else if (myCondition == null && myNewKind == ConditionKind.Single) return "New condition...";
                else if (myCondition.TheKind == ConditionKind.And) return "All of these:";
                else if (myCondition.TheKind == ConditionKind.Or) return "Any of these:";
                else if (myCondition.TheKind == ConditionKind.Single) return myCondition.Sql(myDatabaseType, true).Replace("_", "__");

				throw new InvalidOperationException("Unable to produce label content");
			}
		}

		public ContextMenu ContextMenuContent { get { return myContextMenu; } }

		public string BorderColor
		{
			get
			{
				// Red marks a condition whose IsThisValid is false; placeholders have no condition
				// and stay white.
				if (myCondition == null || myCondition.IsThisValid) return "White";
				else return "Red";
			}
		}

		public bool IsExpanded
		{
			get { return myIsExpanded; }
			set
			{
				if (value != myIsExpanded)
				{
					myIsExpanded = value;
					OnPropertyChanged("IsExpanded");
				}

				// Runs even when the value did not change, so expanding any node expands every
				// ancestor up to the root and keeps it visible; collapsing leaves the parents as
				// they are.
				if (myIsExpanded && myParentNode != null) myParentNode.IsExpanded = true;
			}
		}

		public bool IsSelected
		{
			get { return myIsSelected; }
			set
			{
				if (value != myIsSelected)
				{
					myIsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public string FontStyle
		{
			get
			{
				// Italic marks placeholders, the only nodes built without a condition.
				return (myCondition == null) ? "Italic" : "Normal";
			}
		}

		public bool IsCreatable
		{
			get { return myIsCreatable; }
		}

		public bool IsEditable
		{
			get { return myIsEditable; }
		}

		public bool IsDeletable
		{
			get { return myIsDeletable; }
		}


		/// <summary>
		/// Nothing here watches IsThisValid, so callers invoke this when validity may have changed
		/// to make bindings re-read BorderColor.
		/// </summary>
		public void OnValidityChanged()
		{
			OnPropertyChanged("BorderColor");
		}


		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Each click handler passes the node itself; the delegate decides what changes in the
		/// model and in ChildNodes.
		/// </summary>
		private void CreateClick(object sender, RoutedEventArgs e)
		{
			myCreateNodeDelegate(this);
		}

        private void EditClick(object sender, RoutedEventArgs e)
        {
            myEditNodeDelegate(this);
        }

        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            myDeleteNodeDelegate(this);
        }
    }
}
