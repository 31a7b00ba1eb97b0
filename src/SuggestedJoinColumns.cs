/*
 * Pairs two qualified columns as a suggested join, set once through the constructor and exposed
 * read-only, since no member changes either column afterward.
 */
namespace AdHocQ
{
  public class SuggestedJoinColumns
  {
    private QualifiedColumn myColumn1;
    private QualifiedColumn myColumn2;

    public SuggestedJoinColumns(QualifiedColumn column1, QualifiedColumn column2)
    {
      myColumn1 = column1;
      myColumn2 = column2;
    }

    public QualifiedColumn Column1
    {
      get
      {
        return myColumn1;
      }
    }

    public QualifiedColumn Column2
    {
      get
      {
        return myColumn2;
      }
    }
  }
}
