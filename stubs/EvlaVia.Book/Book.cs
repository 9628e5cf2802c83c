// Stand-in for the es-Builder product's book model (EvlaVia.BookCore.Book).
namespace EvlaVia.BookCore.Book
{
    #region Using Directives

    using EvlaVia.BookCore.Book.BookDB.VistaDBBook;
    using EvlaVia.BookCore.Book.Plugin;
    using EvlaVia.BookWindows.Editor;

    using System;
    using System.Collections.Generic;

    #endregion

    public enum ConnectionType
    {
        OpenOrCreate
    }

    public enum RequireAction
    {
        None,
        Replace
    }

    public enum FieldExpressType
    {
        Value,
        Expression
    }

    public enum LookupType
    {
        None,
        Table,
        File
    }

    [Serializable]
    public class TableAuthorizationObject
    {
    }

    [Serializable]
    public class BookObject
    {
        #region Properties

        public List<TableObject> TableCollection { get; } = new List<TableObject>();

        internal Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Methods

        public void AddProperty<T>(string pKey, T pValue)
        {
            Properties[pKey] = pValue;
        }

        /// <summary>
        /// Reads the table afresh from the book; pReplace puts it in TableCollection in place of the one there.
        /// </summary>
        public TableObject GetTableObject(VistaDBBookConnection pConnection, long pID, bool pReplace)
        {
            TableObject _TableObject = pConnection.ReadTable(pID);
            int _Index = TableCollection.FindIndex(_Item => _Item.ID == pID);
            if (pReplace && _Index >= 0) TableCollection[_Index] = _TableObject;
            return _TableObject;
        }

        #endregion
    }

    [Serializable]
    public class TableObject
    {
        #region Properties

        public long ID { get; set; }

        public string Name { get; set; }

        public List<FieldObject> FieldCollection { get; } = new List<FieldObject>();

        public List<TableAuthorizationObject> AuthorizationCollection { get; set; } = new List<TableAuthorizationObject>();

        public List<BasePluginObject> PluginDataCollection { get; set; } = new List<BasePluginObject>();

        internal Dictionary<string, object> Properties { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Methods

        public void AddProperty<T>(string pKey, T pValue)
        {
            Properties[pKey] = pValue;
        }

        /// <summary>
        /// The name of the table that holds this table's rows in the book file.
        /// </summary>
        public string GetRealTableName()
        {
            return string.Format("_tbl_{0}", ID);
        }

        public FieldObject GetField(string pName)
        {
            return FieldCollection.Find(_Field => string.Compare(_Field.Name, pName, true) == 0);
        }

        #endregion
    }

    [Serializable]
    public class FieldObject
    {
        #region Nested Types

        [Serializable]
        public class ExpressionObject
        {
            public string ExpressionString { get; set; }

            public FieldExpressType ExpressionType { get; set; }
        }

        [Serializable]
        public class AdvanceControlObject
        {
            public bool Enabled { get; set; }

            public string ClassName { get; set; }

            public Dictionary<string, byte[]> ClassOptions { get; } = new Dictionary<string, byte[]>();
        }

        [Serializable]
        public class LookupObject
        {
            [Serializable]
            public class LookupReplacement
            {
                public LookupReplacement(string pFieldName, string pFieldExpression)
                {
                    FieldName = pFieldName;
                    FieldExpression = pFieldExpression;
                }

                public string FieldName { get; set; }

                public string FieldExpression { get; set; }
            }

            public bool Enabled { get; set; }

            public string SourceLocation { get; set; }

            public int TableID { get; set; }

            public string KeyField { get; set; }

            public LookupType SourceType { get; set; }

            public Dictionary<string, string> DisplayFieldCollection { get; set; } = new Dictionary<string, string>();

            public List<LookupReplacement> ReplacementCollection { get; } = new List<LookupReplacement>();

            public bool ReplacementCollectionEnabled { get; set; }

            public bool AdvanceFilterEnabled { get; set; }

            public string AdvanceFilter { get; set; }
        }

        [Serializable]
        public class AutoIncrementObject
        {
            public bool Enabled { get; set; }

            public string DefaultPattern { get; set; }

            public string ResetPattern { get; set; }
        }

        [Serializable]
        public class DetailAggregateObject
        {
            public long DetailTableID { get; set; }

            public string FieldName { get; set; }

            public AggregateType Aggregate { get; set; }
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        /// <summary>
        /// The field's type, as the book keeps it in INF_Type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The key of EditorType.EditorList for the field's type.
        /// </summary>
        public string BaseType
        {
            get { return Type; }
        }

        public RequireAction Action { get; set; }

        public ExpressionObject FieldExpression { get; } = new ExpressionObject();

        public AdvanceControlObject AdvanceControl { get; } = new AdvanceControlObject();

        public LookupObject Lookup { get; } = new LookupObject();

        public AutoIncrementObject AutoIncrement { get; } = new AutoIncrementObject();

        public DetailAggregateObject DetailAggregate { get; } = new DetailAggregateObject();

        #endregion
    }
}
