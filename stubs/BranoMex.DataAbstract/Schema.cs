// Stand-in for the data layer's schema and where expressions (BranoMex.DataAbstract.Schema, .Expressions).
// A schema file holds named SQL commands and data tables (SELECT statements); values always travel as
// parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using BranoMex.DataAbstract.Server;

namespace BranoMex.DataAbstract.Schema
{
    /// <summary>
    /// Loaded from XML: &lt;Schema&gt;&lt;Commands&gt;&lt;Command Name=".."&gt;SQL&lt;/Command&gt;..&lt;/Commands&gt;
    /// &lt;DataTables&gt;&lt;DataTable Name=".."&gt;SELECT ..&lt;/DataTable&gt;..&lt;/DataTables&gt;&lt;/Schema&gt;.
    /// Parameters are written @NAME in the SQL.
    /// </summary>
    public class ServiceSchema
    {
        readonly Dictionary<string, string> fCommands = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> fDataTables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ServiceSchema Load(string aFileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(aFileName);
            ServiceSchema schema = new ServiceSchema();
            foreach (XmlElement element in document.SelectNodes("/Schema/Commands/Command"))
                schema.fCommands.Add(element.GetAttribute("Name"), element.InnerText.Trim());
            foreach (XmlElement element in document.SelectNodes("/Schema/DataTables/DataTable"))
                schema.fDataTables.Add(element.GetAttribute("Name"), element.InnerText.Trim());
            return schema;
        }

        static string Lookup(Dictionary<string, string> aItems, string aName, string aKind)
        {
            if (!aItems.TryGetValue(aName, out string sql))
                throw new ArgumentException(aKind + " not in schema: " + aName);
            return sql;
        }

        static void AddParameters(IDbCommand aCommand, string[] aNames, object[] aValues)
        {
            for (int i = 0; i < (aNames?.Length ?? 0); i++)
            {
                IDbDataParameter parameter = aCommand.CreateParameter();
                parameter.ParameterName = "@" + aNames[i];
                parameter.Value = aValues[i] ?? DBNull.Value;
                aCommand.Parameters.Add(parameter);
            }
        }

        public int ExecuteCommand(IAbstractConnection aConnection, string aCommandName)
        {
            return ExecuteCommand(aConnection, aCommandName, null, null);
        }

        /// <summary>Runs the named command with the given parameters; returns the affected row count.</summary>
        public int ExecuteCommand(IAbstractConnection aConnection, string aCommandName, string[] aParameterNames, object[] aParameterValues)
        {
            using (IDbCommand command = aConnection.NewCommand(Lookup(fCommands, aCommandName, "Command")))
            {
                AddParameters(command, aParameterNames, aParameterValues);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Selects the fields (in that order) from the named data table, filtered by the where
        /// expression (from WhereExpression.ToXmlNode) when one is given.
        /// </summary>
        public IDataReader GetDataReader(IAbstractConnection aConnection, string aTableName, string[] aFieldNames, XmlNode aWhere,
            string[] aParameterNames, object[] aParameterValues, out IDbCommand aCommand)
        {
            List<object> whereValues = new List<object>();
            string sql = "SELECT " + string.Join(", ", aFieldNames.Select(name => "T.\"" + name + "\"")) +
                " FROM (" + Lookup(fDataTables, aTableName, "Data table") + ") T";
            if (aWhere != null)
                sql += " WHERE " + WhereToSql(aWhere, whereValues);
            aCommand = aConnection.NewCommand(sql);
            AddParameters(aCommand, aParameterNames, aParameterValues);
            AddParameters(aCommand, whereValues.Select((value, i) => "WHERE" + i).ToArray(), whereValues.ToArray());
            return aCommand.ExecuteReader();
        }

        static string WhereToSql(XmlNode aNode, List<object> aValues)
        {
            XmlElement element = (XmlElement)aNode;
            // This stub turns only binary, field and constant nodes into SQL and throws for any
            // other; the library also has other expression kinds, such as unary, null, parameter
            // and list expressions.
            switch (element.LocalName)
            {
                case "BinaryExpression":
                    string left = WhereToSql(element.ChildNodes[0], aValues);
                    string right = WhereToSql(element.ChildNodes[1], aValues);
                    switch ((Expressions.BinaryOperator)Enum.Parse(typeof(Expressions.BinaryOperator), element.GetAttribute("Operator")))
                    {
                        case Expressions.BinaryOperator.Equal:
                            return "(" + left + " = " + right + ")";
                    }
                    break;
                case "FieldExpression":
                    return "T.\"" + element.InnerText + "\"";
                case "ConstantExpression":
                    aValues.Add(Convert.ChangeType(element.InnerText, Type.GetType(element.GetAttribute("Type")), CultureInfo.InvariantCulture));
                    return "@WHERE" + (aValues.Count - 1);
            }
            throw new NotSupportedException("Where expression not supported: " + element.OuterXml);
        }
    }
}

namespace BranoMex.DataAbstract.Expressions
{
    /// <summary>
    /// The stub defines only Equal, so only single equality tests can be built; the library's
    /// BinaryOperator also has And, Or, NotEqual and the ordering comparisons.
    /// </summary>
    public enum BinaryOperator
    {
        Equal
    }

    /// <summary>A where clause, handed to the schema as XML.</summary>
    public abstract class WhereExpression
    {
        public XmlNode ToXmlNode()
        {
            return WriteTo(new XmlDocument());
        }

        internal abstract XmlElement WriteTo(XmlDocument aDocument);
    }

    public class BinaryExpression : WhereExpression
    {
        readonly WhereExpression fLeft;
        readonly WhereExpression fRight;
        readonly BinaryOperator fOperator;

        public BinaryExpression(WhereExpression aLeft, WhereExpression aRight, BinaryOperator aOperator)
        {
            fLeft = aLeft;
            fRight = aRight;
            fOperator = aOperator;
        }

        internal override XmlElement WriteTo(XmlDocument aDocument)
        {
            XmlElement element = aDocument.CreateElement("BinaryExpression");
            element.SetAttribute("Operator", fOperator.ToString());
            element.AppendChild(fLeft.WriteTo(aDocument));
            element.AppendChild(fRight.WriteTo(aDocument));
            return element;
        }
    }

    public class FieldExpression : WhereExpression
    {
        readonly string fName;

        public FieldExpression(string aName)
        {
            fName = aName;
        }

        internal override XmlElement WriteTo(XmlDocument aDocument)
        {
            XmlElement element = aDocument.CreateElement("FieldExpression");
            element.InnerText = fName;
            return element;
        }
    }

    public class ConstantExpression : WhereExpression
    {
        readonly object fValue;

        public ConstantExpression(object aValue)
        {
            fValue = aValue;
        }

        internal override XmlElement WriteTo(XmlDocument aDocument)
        {
            XmlElement element = aDocument.CreateElement("ConstantExpression");
            element.SetAttribute("Type", fValue.GetType().FullName);
            element.InnerText = Convert.ToString(fValue, CultureInfo.InvariantCulture);
            return element;
        }
    }
}
