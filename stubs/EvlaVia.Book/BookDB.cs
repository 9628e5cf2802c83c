// Stand-in for the es-Builder product's book store (EvlaVia.BookCore.Book.BookDB), which keeps a book in a VistaDB file.
// VistaDB cannot be had: this one keeps the book in an SQLite file (the layout is in the README).
namespace EvlaVia.BookCore.Book.BookDB
{
    #region Using Directives

    using EvlaVia.BookCore.Book.BookDB.VistaDBBook;

    using Microsoft.Data.Sqlite;

    using System;
    using System.Collections.Generic;
    using System.Data;

    #endregion

    public class BaseBookDBCommand
    {
        #region Fields

        private readonly string _SQL;

        private readonly List<SqliteParameter> _Parameters = new List<SqliteParameter>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// pValues become the parameters @p1, @p2, ...
        /// </summary>
        internal BaseBookDBCommand(string pSQL, params object[] pValues)
        {
            _SQL = pSQL;
            for (int i = 0; i < pValues.Length; i++) _Parameters.Add(new SqliteParameter("@p" + (i + 1), pValues[i] ?? DBNull.Value));
        }

        #endregion

        #region Methods

        public void AddNewParameter(string pName, object pValue, DbType pType)
        {
            _Parameters.Add(new SqliteParameter(pName, pValue ?? DBNull.Value) { DbType = pType });
        }

        public int ExecuteNonQuery(VistaDBBookConnection pConnection)
        {
            using (pConnection.OpenConnection())
            using (SqliteCommand _Command = CreateCommand(pConnection))
            {
                return _Command.ExecuteNonQuery();
            }
        }

        internal List<object[]> ExecuteRows(VistaDBBookConnection pConnection)
        {
            List<object[]> _Rows = new List<object[]>();
            using (pConnection.OpenConnection())
            using (SqliteCommand _Command = CreateCommand(pConnection))
            using (SqliteDataReader _Reader = _Command.ExecuteReader())
            {
                while (_Reader.Read())
                {
                    object[] _Row = new object[_Reader.FieldCount];
                    _Reader.GetValues(_Row);
                    _Rows.Add(_Row);
                }
            }
            return _Rows;
        }

        private SqliteCommand CreateCommand(VistaDBBookConnection pConnection)
        {
            SqliteCommand _Command = pConnection.Connection.CreateCommand();
            _Command.CommandText = _SQL;
            _Command.Parameters.AddRange(_Parameters);
            return _Command;
        }

        #endregion
    }
}

namespace EvlaVia.BookCore.Book.BookDB.VistaDBBook
{
    #region Using Directives

    using EvlaVia.BookCore.Common;

    using Microsoft.Data.Sqlite;

    using System;
    using System.Collections.Generic;

    #endregion

    public class VistaDBBookConnection
    {
        #region Fields

        private string _FileName = "";

        private bool _ReadOnly;

        private SqliteConnection _Connection;

        #endregion

        #region Properties

        internal SqliteConnection Connection
        {
            get { return _Connection; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// An SQLite book has no user, password or encryption key; a missing file is created on Open (OpenOrCreate).
        /// </summary>
        public void Init(string pFileName, string pUserName, string pPassword, string pEncryptionKey, bool pReadOnly, ConnectionType pType)
        {
            _FileName = pFileName;
            _ReadOnly = pReadOnly;
        }

        public BookObject Open()
        {
            BookObject _BookObject = new BookObject();
            using (OpenConnection())
            {
                if (!_ReadOnly)
                {
                    new BaseBookDBCommand("create table if not exists _tables(TBL_Index INTEGER PRIMARY KEY, TBL_Name TEXT);" +
                        "create table if not exists _fields(INF_TBL_Index INTEGER, INF_FieldName TEXT, INF_Type TEXT, INF_Settings BLOB);" +
                        "create table if not exists _settings(SET_TBL_Index INTEGER, SET_Key TEXT, SET_Value BLOB)").ExecuteNonQuery(this);
                }
                new BaseBookDBCommand("select TBL_Index from _tables order by TBL_Index").ExecuteRows(this).ForEach(delegate(object[] _Row)
                {
                    _BookObject.TableCollection.Add(ReadTable(Convert.ToInt64(_Row[0])));
                });
            }
            return _BookObject;
        }

        /// <summary>
        /// Keeps the book file open until the result is disposed; inside it, every call uses that connection.
        /// </summary>
        public IDisposable OpenConnection()
        {
            if (_Connection != null) return new ConnectionScope(null);
            SqliteConnectionStringBuilder _Builder = new SqliteConnectionStringBuilder();
            _Builder.DataSource = _FileName;
            _Builder.Mode = _ReadOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWriteCreate;
            _Builder.Pooling = false;
            _Connection = new SqliteConnection(_Builder.ToString());
            _Connection.Open();
            return new ConnectionScope(this);
        }

        public void Close()
        {
            if (_Connection != null)
            {
                _Connection.Dispose();
                _Connection = null;
            }
        }

        public BaseBookDBCommand GetCommand(string pSQL)
        {
            return new BaseBookDBCommand(pSQL);
        }

        public void SaveTableSetting(TableObject pTableObject, string pKey)
        {
            SaveSetting(pTableObject.ID, pKey, pTableObject.Properties[pKey]);
        }

        public void SaveBookSetting(BookObject pBookObject, string pKey)
        {
            SaveSetting(-1, pKey, pBookObject.Properties[pKey]);
        }

        /// <summary>
        /// Writes back the type and settings of each field of pTableObject marked RequireAction.Replace.
        /// </summary>
        public void UpdateTableSchema(TableObject pTableObject, TableObject pOldTableObject)
        {
            using (OpenConnection())
            {
                pTableObject.FieldCollection.FindAll(_Field => _Field.Action == RequireAction.Replace).ForEach(delegate(FieldObject _Field)
                {
                    new BaseBookDBCommand("update _fields set INF_Type = @p1, INF_Settings = @p2 where INF_TBL_Index = @p3 and INF_FieldName = @p4",
                        _Field.Type, Utilities.Serialize<FieldObject>(_Field, false), pTableObject.ID, _Field.Name).ExecuteNonQuery(this);
                });
            }
        }

        internal TableObject ReadTable(long pID)
        {
            TableObject _TableObject = new TableObject();
            _TableObject.ID = pID;
            using (OpenConnection())
            {
                new BaseBookDBCommand("select TBL_Name from _tables where TBL_Index = @p1", pID).ExecuteRows(this).ForEach(_Row => _TableObject.Name = _Row[0] as string);
                new BaseBookDBCommand("select INF_FieldName, INF_Type, INF_Settings from _fields where INF_TBL_Index = @p1 order by rowid", pID).ExecuteRows(this).ForEach(delegate(object[] _Row)
                {
                    byte[] _Settings = _Row[2] as byte[];
                    FieldObject _FieldObject = _Settings == null ? new FieldObject() : Utilities.Deserialize<FieldObject>(_Settings, false);
                    _FieldObject.Name = _Row[0] as string;
                    _FieldObject.Type = _Row[1] as string;
                    _FieldObject.Action = RequireAction.None;
                    _TableObject.FieldCollection.Add(_FieldObject);
                });
            }
            return _TableObject;
        }

        private void SaveSetting(long pIndex, string pKey, object pValue)
        {
            using (OpenConnection())
            {
                new BaseBookDBCommand("delete from _settings where SET_TBL_Index = @p1 and SET_Key = @p2", pIndex, pKey).ExecuteNonQuery(this);
                new BaseBookDBCommand("insert into _settings(SET_TBL_Index, SET_Key, SET_Value) values(@p1, @p2, @p3)",
                    pIndex, pKey, pValue as byte[] ?? Utilities.Serialize<object>(pValue, false)).ExecuteNonQuery(this);
            }
        }

        #endregion

        #region Nested Types

        private sealed class ConnectionScope : IDisposable
        {
            private VistaDBBookConnection _Owner;

            public ConnectionScope(VistaDBBookConnection pOwner)
            {
                _Owner = pOwner;
            }

            public void Dispose()
            {
                if (_Owner != null) _Owner.Close();
                _Owner = null;
            }
        }

        #endregion
    }
}
