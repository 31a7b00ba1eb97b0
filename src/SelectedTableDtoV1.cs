/*
 * Holds one selected table's settings as public fields that XmlSerializer reads and writes under
 * the element names in the attributes; the empty constructor is the one the serializer calls, and
 * the other sets every field in one step.
 */
using System;
using System.Xml.Serialization;

namespace AdHocQ
{
  public class SelectedTableDtoV1
  {
    /// <summary>
    /// The element name, not the field name, fixes the XML, so renaming a field keeps saved XML
    /// readable while changing this string does not.
    /// </summary>
    [XmlElement("schema")]
    public string MySchema;

    [XmlElement("tableName")]
    public string MyTableName;

    [XmlElement("alias")]
    public string MyAlias;

    [XmlElement("useJoin")]
    public bool MyUseJoin;

    [XmlElement("column1")]
    public string MyColumn1;

    [XmlElement("column1SideIsMatched")]
    public bool MyColumn1SideIsMatched;

    [XmlElement("column2")]
    public string MyColumn2;

    [XmlElement("column2SideIsMatched")]
    public bool MyColumn2SideIsMatched;

    //--
    //-- constructors
    //--

    public SelectedTableDtoV1()
    {

    }

    public SelectedTableDtoV1(String schema
        , string tableName
        , string alias
        , bool useJoin
        , string column1, bool column1SideIsMatched
        , string column2, bool column2SideIsMatched)
    {
        MySchema = schema;
        MyTableName = tableName;
        MyAlias = alias;
        MyUseJoin = useJoin;
        MyColumn1 = column1;
        MyColumn1SideIsMatched = column1SideIsMatched;
        MyColumn2 = column2;
        MyColumn2SideIsMatched = column2SideIsMatched;
    }
  }
}
