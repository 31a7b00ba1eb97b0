/*
 * Holds one table chosen for a query with its alias and, when it is joined, the two columns that
 * link it and whether each side keeps only matched rows. Sql turns this into a FROM item: either
 * the quoted table and alias alone, or a join clause whose kind comes from the two match flags.
 * Column1Qualification reads and writes through Column1 and does nothing while Column1 is null.
 */
using System;

namespace AdHocQ {
  public class SelectedTable {
    // Private

    private SchemaTable mySchemaTable;

    // Constructors

    public SelectedTable() {
      // The default table has an empty SchemaTable, an empty alias and no join columns, with both
      // sides set to keep all rows.
      mySchemaTable = new SchemaTable();
      TableAlias = string.Empty;
      Column1 = null;
      Column2 = null;
      Column1SideIsMatched = false;
      Column2SideIsMatched = false;
    }

    public SelectedTable(SchemaTable schemaTable, string alias) {
      mySchemaTable = schemaTable;
      TableAlias = alias;
      Column1 = null;
      Column2 = null;
      Column1SideIsMatched = false;
      Column2SideIsMatched = false;
    }

    public SelectedTable(SchemaTable schemaTable, string alias, QualifiedColumn column1, bool column1SideIsMatched, QualifiedColumn column2, bool column2SideIsMatched) {
      mySchemaTable = schemaTable;
      TableAlias = alias;
      Column1 = column1;
      Column1SideIsMatched = column1SideIsMatched;
      Column2 = column2;
      Column2SideIsMatched = column2SideIsMatched;
    }

    // Public methods

    public SchemaTable SchemaTable { get { return mySchemaTable; } }
    public string TableAlias { get; set; }
    public QualifiedColumn Column1 { get; set; }
    public bool Column1SideIsMatched { get; set; }
    public QualifiedColumn Column2 { get; set; }
    public bool Column2SideIsMatched { get; set; }

    public string Column1Qualification {
      get {
        if (Column1 == null) {
          return null;
        }
        return Column1.Qualification;
      }
      set {
        if (Column1 != null) {
          Column1.Qualification = value;
        }
      }
    }

    /// <summary>
    /// Labels one join side: true means that side keeps only matched rows, false means it keeps all
    /// rows.
    /// </summary>
    public static string JoinSideToString(bool isMatched) {
      if (isMatched) {
        return "matched";
      }
      else {
        return "all rows";
      }
    }

    public string Sql(string databaseType, bool useJoin) {
      // Without a join, the table is emitted as the quoted schema table followed by the quoted
      // alias, with no ON clause.
      if (!useJoin) {
        return Connection.SpaceQuotedSchemaTable(databaseType, mySchemaTable) + " " + Connection.SpaceQuote(databaseType, TableAlias);
      }

      string theJoin;
      // The two flags map to the join kind: both matched gives INNER, only Column2 matched gives
      // LEFT OUTER, only Column1 matched gives RIGHT OUTER, and neither gives FULL OUTER.
      if (Column1SideIsMatched && Column2SideIsMatched) {
        theJoin = "INNER JOIN";
      }
      else if (!Column1SideIsMatched && Column2SideIsMatched) {
        theJoin = "LEFT OUTER JOIN";
      }
      else if (Column1SideIsMatched && !Column2SideIsMatched) {
        theJoin = "RIGHT OUTER JOIN";
      }
      else if (!Column1SideIsMatched && !Column2SideIsMatched) {
        theJoin = "FULL OUTER JOIN";
      }
      else {
        throw new InvalidOperationException("Unhandled join state");
      }

      // The ON condition uses the string form of each QualifiedColumn, giving for example "INNER
      // JOIN <table> <alias> ON c1 = c2".
      return theJoin + " " + Connection.SpaceQuotedSchemaTable(databaseType, mySchemaTable) + " " + Connection.SpaceQuote(databaseType, TableAlias) + " ON " + Column1 + " = " + Column2;
    }
  }
}
