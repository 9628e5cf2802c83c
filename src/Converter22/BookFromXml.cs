/*
 * Reads XML export files and writes their contents into a book database opened through a VistaDB
 * book connection. OpenBook has to run first: it sets the connection and book fields that every
 * import method checks and uses, and Dispose closes that connection at the end. Each import method
 * loads its XML file without external resolution and walks the book's tables. It matches XML
 * elements whose index equals a table's ID and writes what it finds into the book. Gallery images
 * go into row cells, field definitions go into the _fields table and the table schema, and layouts
 * and shortcut panels are saved as table or book settings. Embedded images stored with
 * BinaryFormatter are read through a binder that admits only Bitmap and Metafile types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.Common;
using System.Windows.Forms;
using System.Xml;
using System.Data.SqlClient;
using System.Drawing;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;
using EvlaVia.BookWindows.Editor;
using EvlaVia.BookWindows.Editor.String;
using EvlaVia.BookCore.Book.Plugin;

namespace Converter22
{
    /// <summary>
    /// Holds one open book for the lifetime of the instance. OpenBook fills both fields below, the
    /// import methods read them, and Dispose closes the connection. Creating the instance in a
    /// using block therefore closes the book when the block exits.
    /// </summary>
    public class BookFromXml:IDisposable
    {
        /// <summary>
        /// Connection to the book file. It stays null until OpenBook creates it, and every public
        /// import method returns without doing anything while it is null.
        /// </summary>
        EvlaVia.BookCore.Book.BookDB.VistaDBBook.VistaDBBookConnection _BookConnection = null;
        /// <summary>
        /// Book model returned by opening the connection. Its TableCollection drives every
        /// per-table import loop, and it also receives book-level settings such as the shortcut
        /// layouts.
        /// </summary>
        EvlaVia.BookCore.Book.BookObject _BookObject = null;
        /// <summary>
        /// Creates the connection, initialises it for pFile with ConnectionType.OpenOrCreate, and
        /// opens the book. On failure no exception reaches the caller: the failure is reported only
        /// through a dialog, the process exit code and a log line.
        /// </summary>
        public void OpenBook(string pFile)
        {
            try
            {
                _BookConnection = new EvlaVia.BookCore.Book.BookDB.VistaDBBook.VistaDBBookConnection();
                _BookConnection.Init(pFile, "", "", "", false, EvlaVia.BookCore.Book.ConnectionType.OpenOrCreate);
                // If Init or Open throws, control jumps to the catch block before this assignment,
                // so _BookObject keeps its previous value.
                _BookObject = _BookConnection.Open();
            }
            catch (Exception ex)
            {
                Common.ShowError("Cannot open the file!\n" + ex.Message);
                // Setting the exit code to 1 does not stop execution. The caller keeps running,
                // and the code only shows up when the process later ends.
                Environment.ExitCode = 1;
                // The log entry carries the "ex:open:" prefix followed by the exception message,
                // so open failures can be told apart in the log.
                Program.WriteLog("ex:open:" + ex.Message);
            }
        }

        /// <summary>
        /// import image gallery
        /// </summary>
        /// <param name="pFile"></param>
        public void ImportImageGallery(string pFile)
        {
            // Requires a connection from OpenBook. A book with no tables is left untouched, and
            // its XML file is never even loaded.
            if (_BookConnection != null)
            {
                if (_BookObject.TableCollection.Count > 0)
                {
                    XmlDocument _Document = new XmlDocument();
                    // With XmlResolver set to null, XmlDocument does not fetch external DTDs or
                    // entities referenced by the file while loading it.
                    _Document.XmlResolver = null;
                    _Document.Load(pFile);
                    // All the row updates below run inside the scope of the object returned by
                    // OpenConnection, which is disposed once every table has been processed.
                    using (_BookConnection.OpenConnection())
                    {
                        _BookObject.TableCollection.ForEach(delegate(EvlaVia.BookCore.Book.TableObject _TableObjectItem)
                        {
                            // Selects the gallery data for this table by its numeric ID. For
                            // example, a table with ID 3 selects the ImageGallery/Table element
                            // whose Index child is 3.
                            XmlElement _TableXML = Converter.GetSingleElement(string.Format("ImageGallery/Table[Index={0}]", _TableObjectItem.ID), _Document.DocumentElement);
                            List<XmlElement> _RowList = Converter.GetMultiElement("Row", _TableXML);
                            _RowList.ForEach(delegate(XmlElement _RowXML)
                            {
                                // The row's auto ID is kept as text, with "0" as the second
                                // argument. It is parsed into the UPDATE key only when a gallery
                                // is actually written.
                                string _RowAutoID = Converter.GetSingleElementValue("ID", "0", _RowXML);
                                List<XmlElement> _FieldXMLList = Converter.GetMultiElement("Fields/Field", _RowXML);
                                _FieldXMLList.ForEach(delegate(XmlElement _FieldXML)
                                {
                                    string _FieldName = Converter.GetSingleElementValue("Name", "", _FieldXML);
                                    string _Image = Converter.GetSingleElementValue("Image", "", _FieldXML);
                                    if (!string.IsNullOrEmpty(_Image))
                                    {
                                    }
                                    else
                                    {
                                        // Only fields without an Image value reach this branch,
                                        // where their GalleryItems children are collected into one
                                        // list of ImageInfo entries.
                                        List<XmlElement> _GalleryItemXMLList = Converter.GetMultiElement("GalleryItems/GalleryItem", _FieldXML);
                                        if (_GalleryItemXMLList.Count() > 0)
                                        {
                                            List<EvlaVia.BookWindows.Editor.Image.GalleryEditor.ImageInfo> _ImageInfoList = new List<EvlaVia.BookWindows.Editor.Image.GalleryEditor.ImageInfo>();
                                            _GalleryItemXMLList.ForEach(delegate(XmlElement _GalleryItem)
                                            {
                                                string _ImageName = Converter.GetSingleElementValue("Name", "", _GalleryItem);
                                                string _ImageData = Converter.GetSingleElementValue("Image", "", _GalleryItem);
                                                string _ImageWidth = Converter.GetSingleElementValue("Width", "", _GalleryItem);
                                                string _ImageHeight = Converter.GetSingleElementValue("Height", "", _GalleryItem);
                                                int _W = 0;
                                                int _H = 0;
                                                // A width or height that is missing or not numeric
                                                // makes TryParse yield 0, and that 0 is stored. For
                                                // example, Width "640" with an empty Height gives
                                                // Size(640, 0).
                                                int.TryParse(_ImageWidth, out _W);
                                                int.TryParse(_ImageHeight, out _H);
                                                // Items with empty Image data are dropped, so a
                                                // gallery whose items all lack data writes nothing.
                                                // Convert.FromBase64String throws FormatException on
                                                // malformed text, and no handler in this method
                                                // catches it.
                                                if (!string.IsNullOrEmpty(_ImageData))
                                                {
                                                    EvlaVia.BookWindows.Editor.Image.GalleryEditor.ImageInfo _ImageInfo = new EvlaVia.BookWindows.Editor.Image.GalleryEditor.ImageInfo();
                                                    _ImageInfo.Name = _ImageName;
                                                    _ImageInfo.ImageByte = Convert.FromBase64String(_ImageData);
                                                    _ImageInfo.ImageSize = new Size(_W, _H);
                                                    _ImageInfoList.Add(_ImageInfo);
                                                }
                                            });
                                            // The database is updated only when at least one image
                                            // was decoded. Otherwise the stored cell keeps
                                            // whatever it held before.
                                            if (_ImageInfoList.Count > 0)
                                            {
                                                // The whole gallery is stored as one serialized
                                                // ImageInfo array in a single binary cell, not as
                                                // one row per image.
                                                byte[] _GalleryItems = EvlaVia.BookCore.Common.Utilities.Serialize<EvlaVia.BookWindows.Editor.Image.GalleryEditor.ImageInfo[]>(_ImageInfoList.ToArray(), false);
                                                long _RowID = 0;
                                                // A row ID that does not parse becomes 0, so the
                                                // UPDATE then targets the row whose _auto_id is 0.
                                                long.TryParse(_RowAutoID, out _RowID);
                                                // The column name is placed inside brackets, and any
                                                // "]" in it is doubled so it cannot close the
                                                // bracket early. For example, a field named a]b
                                                // becomes [a]]b]. The data and the row ID are passed
                                                // as parameters rather than as text.
                                                EvlaVia.BookCore.Book.BookDB.BaseBookDBCommand _Command = _BookConnection.GetCommand(string.Format("update {0} set [{1}] = @p1 where _auto_id = @p2", _TableObjectItem.GetRealTableName(), _FieldName.Replace("]", "]]")));
                                                _Command.AddNewParameter("@p1", _GalleryItems, System.Data.DbType.Binary);
                                                _Command.AddNewParameter("@p2", _RowID, System.Data.DbType.Int64);
                                                // Issues one UPDATE per gallery field per row, each
                                                // on the same connection.
                                                _Command.ExecuteNonQuery(_BookConnection);
                                            }
                                        }
                                    }
                                });
                            });
                        });
                    }
                }
            }
        }

        /// <summary>
        /// import field type
        /// </summary>
        /// <param name="pFile"></param>
        public void ImportFieldType(string pFile)
        {
            // Uses the same guard as the gallery import: nothing happens without an open
            // connection or when the book has no tables.
            if (_BookConnection != null)
            {
                if (_BookObject.TableCollection.Count > 0)
                {
                    XmlDocument _Document = new XmlDocument();
                    _Document.XmlResolver = null;
                    _Document.Load(pFile);
                    using (_BookConnection.OpenConnection())
                    {
                        _BookObject.TableCollection.ForEach(delegate(EvlaVia.BookCore.Book.TableObject _TableObjectItem)
                        {
                            // Collects every Field element whose TableIndex equals this table's
                            // ID. For example, ID 5 gives Fields/Field[TableIndex=5].
                            List<XmlElement> _FieldXMLList = Converter.GetMultiElement(string.Format("Fields/Field[TableIndex={0}]", _TableObjectItem.ID), _Document.DocumentElement);
                            if (_FieldXMLList != null)
                            {
                                _FieldXMLList.ForEach(delegate(XmlElement _FieldXML)
                                {
                                    string _FieldName = Converter.GetSingleElementValue("FieldName", "", _FieldXML);
                                    string _FieldType = Converter.GetSingleElementValue("FieldType", "", _FieldXML);
                                    // Fields with an empty name are skipped in this pass. The type
                                    // text is written even when it is empty.
                                    if (!string.IsNullOrEmpty(_FieldName))
                                    {
                                        // The table ID is formatted into the SQL text as a number,
                                        // while the field name and the type go through @p2 and
                                        // @p1.
                                        string _SQL = string.Format("update _fields set INF_Type = @p1 where INF_TBL_Index = {0} and INF_FieldName = @p2", _TableObjectItem.ID);
                                        EvlaVia.BookCore.Book.BookDB.BaseBookDBCommand _Command = _BookConnection.GetCommand(_SQL);
                                        _Command.AddNewParameter("@p1", _FieldType, System.Data.DbType.String);
                                        _Command.AddNewParameter("@p2", _FieldName, System.Data.DbType.String);
                                        _Command.ExecuteNonQuery(_BookConnection);
                                    }
                                });
                                // GetTableObject runs only after every type update for this table
                                // has executed, so whatever it reads through the connection comes
                                // after those changes.
                                TableObject _TableObject = _BookObject.GetTableObject(_BookConnection, _TableObjectItem.ID, false);
                                // The clone is taken before any field edits below, so it keeps the
                                // table as it was read, while _TableObject is the instance whose
                                // fields get changed. On the clone, the authorization and
                                // plugin-data lists are replaced by empty lists before both
                                // objects go to UpdateTableSchema.
                                TableObject _Table = EvlaVia.BookCore.Common.Utilities.Clone<TableObject, BookObject>(_TableObject, false, true);
                                _Table.AuthorizationCollection = new List<TableAuthorizationObject>();
                                _Table.PluginDataCollection = new List<BasePluginObject>();
                                // Second pass over the same Field elements. Each one is matched to
                                // a field by name through GetField, and names that match no field
                                // are skipped silently.
                                _FieldXMLList.ForEach(delegate(XmlElement _FieldXML)
                                {
                                    string _FieldName = Converter.GetSingleElementValue("FieldName", "", _FieldXML);
                                    FieldObject _FieldObject = _TableObject.GetField(_FieldName);
                                    if (_FieldObject != null)
                                    {
                                        // Marks the field with RequireAction.Replace before its
                                        // expression, control, lookup, auto-increment and
                                        // aggregate settings are rewritten.
                                        _FieldObject.Action = RequireAction.Replace;
                                        string _FieldExpressionType = Converter.GetSingleElementValue("FieldExpressionType", "", _FieldXML);
                                        string _FieldExpressionString = Converter.GetSingleElementValue("FieldExpressionString", "", _FieldXML);
                                        _FieldObject.FieldExpression.ExpressionString = _FieldExpressionString;
                                        FieldExpressType _FieldExpressType = FieldExpressType.Value;
                                        // Enum.TryParse is case-sensitive here. When the text is
                                        // neither a member name nor a number, it sets the out
                                        // value to the enum's zero value.
                                        Enum.TryParse<FieldExpressType>(_FieldExpressionType, out _FieldExpressType);
                                        _FieldObject.FieldExpression.ExpressionType = _FieldExpressType;
                                        string _FieldControlEnabled = Converter.GetSingleElementValue("FieldControlEnabled", "0", _FieldXML);
                                        string _FieldControlClassName = Converter.GetSingleElementValue("FieldControlClassName", "", _FieldXML);
                                        // Only the exact text "1" enables the advanced control.
                                        // Values such as "true" or "yes" leave it disabled.
                                        _FieldObject.AdvanceControl.Enabled = _FieldControlEnabled == "1";
                                        // Compares without regard to case and maps the
                                        // RichTextEditor class name to RichTextMenuEditor. Any
                                        // other class name, including an empty one, is copied
                                        // unchanged.
                                        if (string.Compare("EvlaVia.BookWindows.Editor.Memo.RichTextEditor", _FieldControlClassName, true) == 0)
                                        {
                                            _FieldObject.AdvanceControl.ClassName = "EvlaVia.BookWindows.Editor.Memo.RichTextMenuEditor";
                                        }
                                        else
                                        {
                                            _FieldObject.AdvanceControl.ClassName = _FieldControlClassName;
                                        }
                                        // Editor options are imported only for base types present
                                        // in EditorType.EditorList. The list stored for the type
                                        // decides which option classes are accepted below.
                                        if (EditorType.EditorList.ContainsKey(_FieldObject.BaseType))
                                        {
                                            List<Type> _EditorList = EditorType.EditorList[_FieldObject.BaseType];
                                            List<XmlElement> _EditorXMLList = Converter.GetMultiElement("FieldControlOptionsCollection/Editor", _FieldXML);
                                            _EditorXMLList.ForEach(delegate(XmlElement _EditorXML)
                                            {
                                                string _EditorClass = Converter.GetSingleElementValue("Class", "", _EditorXML);
                                                if (!string.IsNullOrEmpty(_EditorClass))
                                                {
                                                    EditorOptions _EditorOptionData = new EditorOptions();
                                                    // Resolves the class name without regard to case,
                                                    // and only within the assembly that defines
                                                    // EditorOptions. With throwOnError set to false, an
                                                    // unknown name yields null and that Editor element
                                                    // is skipped.
                                                    Type _OptionsAssemblyType = _EditorOptionData.GetType().Assembly.GetType(_EditorClass, false, true);
                                                    if (_OptionsAssemblyType != null)
                                                    {
                                                        // Three gates have to pass: the type is found, it is
                                                        // allowed for this field's base type, and
                                                        // EditorOptionCollection has an entry under its full
                                                        // name that names the type to instantiate.
                                                        if (_EditorList.Contains(_OptionsAssemblyType))
                                                        {
                                                            if (EditorType.EditorOptionCollection.ContainsKey(_OptionsAssemblyType.FullName))
                                                            {
                                                                Type _EditType = EditorType.EditorOptionCollection[_OptionsAssemblyType.FullName];
                                                                // An exception anywhere from creating the instance
                                                                // through serializing it skips this Editor element,
                                                                // including the ClassOptions write, and the loop
                                                                // moves on to the next element.
                                                                try
                                                                {
                                                                    // The cast with "as" yields null for a type that
                                                                    // does not derive from EditorOptions, and that
                                                                    // element is then skipped.
                                                                    EditorOptions _Editor = Activator.CreateInstance(_EditType) as EditorOptions;
                                                                    if (_Editor != null)
                                                                    {
                                                                        // Visits every public property of the options type.
                                                                        // Each one takes its value from the XML child
                                                                        // element of the same name, except for Options,
                                                                        // which is built from a list.
                                                                        PropertyInfo[] _PropertyList = _EditType.GetProperties();
                                                                        for (int i = 0; i < _PropertyList.Length; i++)
                                                                        {
                                                                            PropertyInfo _PropertyItem = _PropertyList[i];
                                                                            // The property name is matched without regard to
                                                                            // case. The property is always assigned, and it gets
                                                                            // an empty list when there are no Options/Item
                                                                            // elements.
                                                                            if (string.Compare("Options", _PropertyItem.Name, true) == 0)
                                                                            {
                                                                                List<EvlaVia.BookWindows.Editor.String.StringListOption> _StringListOptionCollection = new List<StringListOption>();
                                                                                List<XmlElement> _OptionXMLList = Converter.GetMultiElement("Options/Item", _EditorXML);
                                                                                _OptionXMLList.ForEach(delegate(XmlElement _OptionItem)
                                                                                {
                                                                                    StringListOption _StringListOption = new StringListOption();
                                                                                    _StringListOption.Caption = Converter.GetSingleElementValue("Caption", "", _OptionItem);
                                                                                    // Checked is true only when the text equals "True"
                                                                                    // in any letter case. A missing element falls back
                                                                                    // to "False", and "1" also gives false.
                                                                                    _StringListOption.Checked = string.Compare("True", Converter.GetSingleElementValue("Checked", "False", _OptionItem), true) == 0;
                                                                                    _StringListOption.Value = Converter.GetSingleElementValue("Value", "", _OptionItem);
                                                                                    _StringListOptionCollection.Add(_StringListOption);
                                                                                });
                                                                                _PropertyItem.SetValue(_Editor, _StringListOptionCollection, null);
                                                                            }
                                                                            else if (string.Compare("Sections", _PropertyItem.Name, true) == 0)
                                                                            {
                                                                            }
                                                                            else
                                                                            {
                                                                                // Reads the child element named after the property.
                                                                                // For example, a property called Width reads the
                                                                                // Width element under this Editor.
                                                                                string _EditorSettings = Converter.GetSingleElementValue(_PropertyItem.Name, "", _EditorXML);
                                                                                // An empty or missing value leaves the property at
                                                                                // the value the constructor gave it, for every
                                                                                // supported type.
                                                                                if (!string.IsNullOrEmpty(_EditorSettings))
                                                                                {
                                                                                    // An Image property is expected as base64 text of a
                                                                                    // BinaryFormatter stream. The binder limits which
                                                                                    // types may appear in it, and any failure leaves the
                                                                                    // property unchanged.
                                                                                    if (_PropertyItem.PropertyType == typeof(Image))
                                                                                    {
                                                                                        if (!string.IsNullOrEmpty(_EditorSettings))
                                                                                        {
                                                                                            try
                                                                                            {
                                                                                                byte[] _Data = Convert.FromBase64String(_EditorSettings);
                                                                                                if (_Data != null)
                                                                                                {
                                                                                                    BinaryFormatter _ImageFormat = new BinaryFormatter();
                                                                                                    _ImageFormat.Binder = new ImageSerializationBinder();
                                                                                                    using (MemoryStream _Stream = new MemoryStream(_Data))
                                                                                                    {
                                                                                                        object _ImageObject = _ImageFormat.Deserialize(_Stream);
                                                                                                        if (_ImageObject != null) _PropertyItem.SetValue(_Editor, _ImageObject as Image, null);
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                            catch (Exception)
                                                                                            {
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    else if (_PropertyItem.PropertyType.IsEnum)
                                                                                    {
                                                                                        if (!string.IsNullOrEmpty(_EditorSettings))
                                                                                        {
                                                                                            try
                                                                                            {
                                                                                                // Enum.Parse ignores case here and also accepts
                                                                                                // numeric text. A value that matches no member
                                                                                                // throws, the exception is swallowed, and the
                                                                                                // property stays as constructed.
                                                                                                object _Value = Enum.Parse(_PropertyItem.PropertyType, _EditorSettings, true);
                                                                                                _PropertyItem.SetValue(_Editor,_Value, null);
                                                                                            }
                                                                                            catch (Exception)
                                                                                            {
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    else if (_PropertyItem.PropertyType == typeof(string))
                                                                                    {
                                                                                        // String properties take the element text verbatim,
                                                                                        // with no trimming or conversion.
                                                                                        _PropertyItem.SetValue(_Editor, _EditorSettings, null);
                                                                                    }
                                                                                    else if (_PropertyItem.PropertyType == typeof(DateTime))
                                                                                    {
                                                                                        if (!string.IsNullOrEmpty(_EditorSettings))
                                                                                        {
                                                                                            DateTime _DateTime;
                                                                                            // A date that does not parse leaves
                                                                                            // DateTime.MinValue in _DateTime, and that value is
                                                                                            // still assigned to the property.
                                                                                            DateTime.TryParse(_EditorSettings, out _DateTime);
                                                                                            _PropertyItem.SetValue(_Editor, _DateTime, null);
                                                                                        }
                                                                                    }
                                                                                    else if (_PropertyItem.PropertyType == typeof(bool))
                                                                                    {
                                                                                        if (!string.IsNullOrEmpty(_EditorSettings))
                                                                                        {
                                                                                            bool _Value =false;
                                                                                            // bool.TryParse accepts only "True" or "False" in
                                                                                            // any case, with surrounding spaces allowed. Any
                                                                                            // other text, such as "1", assigns false.
                                                                                            bool.TryParse(_EditorSettings, out _Value);
                                                                                            _PropertyItem.SetValue(_Editor, _Value, null);
                                                                                        }
                                                                                    }
                                                                                    else if (_PropertyItem.PropertyType == typeof(decimal)||
                                                                                        _PropertyItem.PropertyType == typeof(short)||
                                                                                        _PropertyItem.PropertyType == typeof(int)||
                                                                                        _PropertyItem.PropertyType == typeof(long) ||
                                                                                        _PropertyItem.PropertyType == typeof(float))
                                                                                    {
                                                                                        // Each numeric type is parsed with its own TryParse
                                                                                        // using the current culture's separators. Text that
                                                                                        // fails, such as "40000" for a short, assigns 0.
                                                                                        if (!string.IsNullOrEmpty(_EditorSettings))
                                                                                        {
                                                                                            if (_PropertyItem.PropertyType == typeof(decimal))
                                                                                            {
                                                                                                decimal _Value =0;
                                                                                                decimal.TryParse(_EditorSettings, out _Value);
                                                                                                _PropertyItem.SetValue(_Editor, _Value, null);
                                                                                            }
                                                                                            else if (_PropertyItem.PropertyType == typeof(short))
                                                                                            {
                                                                                                short _Value = 0;
                                                                                                short.TryParse(_EditorSettings, out _Value);
                                                                                                _PropertyItem.SetValue(_Editor, _Value, null);
                                                                                            }
                                                                                            else if (_PropertyItem.PropertyType == typeof(int))
                                                                                            {
                                                                                                int _Value = 0;
                                                                                                int.TryParse(_EditorSettings, out _Value);
                                                                                                _PropertyItem.SetValue(_Editor, _Value, null);
                                                                                            }
                                                                                            else if (_PropertyItem.PropertyType == typeof(long))
                                                                                            {
                                                                                                long _Value = 0;
                                                                                                long.TryParse(_EditorSettings, out _Value);
                                                                                                _PropertyItem.SetValue(_Editor, _Value, null);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        // Chooses the storage key. When the options class
                                                                        // name equals the XML control class name, the key is
                                                                        // the control's class name as stored above; for
                                                                        // example, a RichTextEditor entry is stored under
                                                                        // the RichTextMenuEditor name. In every other case
                                                                        // the key is the options type's full name. Assigning
                                                                        // through the indexer replaces any earlier entry
                                                                        // with the same key.
                                                                        _FieldObject.AdvanceControl.ClassOptions[string.Compare(_OptionsAssemblyType.FullName, _FieldControlClassName, true) == 0 ? _FieldObject.AdvanceControl.ClassName : _OptionsAssemblyType.FullName] = EvlaVia.BookCore.Common.Utilities.Serialize<EditorOptions>(_Editor, false);

                                                                    }
                                                                }
                                                                catch (Exception)
                                                                {
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            });
                                        }
                                        // The lookup settings are read as text. Only "1" enables
                                        // the lookup, and the table index comes with "-1" as the
                                        // second argument.
                                        string _FieldLookupEnabled = Converter.GetSingleElementValue("FieldLookupEnabled", "0", _FieldXML);
                                        string _FieldLookupFilePath = Converter.GetSingleElementValue("FieldLookupFilePath", "", _FieldXML);
                                        string _FieldLookupTableIndex = Converter.GetSingleElementValue("FieldLookupTableIndex", "-1", _FieldXML);
                                        string _FieldLookupKeyField = Converter.GetSingleElementValue("FieldLookupKeyField", "", _FieldXML);
                                        _FieldObject.Lookup.Enabled = _FieldLookupEnabled == "1";
                                        _FieldObject.Lookup.SourceLocation = _FieldLookupFilePath;
                                        // Convert.ToInt32 throws FormatException on non-numeric
                                        // text. This line sits outside the editor try block, so
                                        // such an exception ends ImportFieldType.
                                        _FieldObject.Lookup.TableID = Convert.ToInt32(_FieldLookupTableIndex);
                                        _FieldObject.Lookup.KeyField = _FieldLookupKeyField;
                                        // The source type is derived from two values. When the
                                        // lookup is enabled with an empty path the source is
                                        // Table, for example "1" with "". When it is enabled with
                                        // a path the source is File. When it is disabled the
                                        // source is None, whatever the path holds.
                                        if (_FieldObject.Lookup.Enabled && string.IsNullOrEmpty(_FieldObject.Lookup.SourceLocation))
                                        {
                                            _FieldObject.Lookup.SourceType = LookupType.Table;
                                        }
                                        else if (_FieldObject.Lookup.Enabled && !string.IsNullOrEmpty(_FieldObject.Lookup.SourceLocation))
                                        {
                                            _FieldObject.Lookup.SourceType = LookupType.File;
                                        }
                                        else
                                        {
                                            _FieldObject.Lookup.SourceType = LookupType.None;
                                        }

                                        // The display mapping is rebuilt from scratch on each
                                        // import. A repeated Key keeps its last value, and a
                                        // missing Key is stored under the empty string.
                                        _FieldObject.Lookup.DisplayFieldCollection = new Dictionary<string, string>();
                                        List<XmlElement> _LookupMappings = Converter.GetMultiElement("FieldLookupMappings", _FieldXML);
                                        _LookupMappings.ForEach(delegate(XmlElement _LookupMapping)
                                        {
                                            List<XmlElement> _FieldLookupMappings = Converter.GetMultiElement("FieldLookupMapping", _LookupMapping);
                                            _FieldLookupMappings.ForEach(delegate(XmlElement _LookupMappingItem)
                                            {
                                                string _FieldLookupMappingKey = Converter.GetSingleElementValue("Key", "", _LookupMappingItem);
                                                string _FieldLookupMappingValue = Converter.GetSingleElementValue("Value", "", _LookupMappingItem);
                                                _FieldObject.Lookup.DisplayFieldCollection[_FieldLookupMappingKey] = _FieldLookupMappingValue;
                                            });
                                        });
                                        int _ReplacementCount = 0;
                                        // Replacements are appended to the field's existing
                                        // ReplacementCollection, which is not cleared first. Only
                                        // items with a non-empty Key are added, and the Key itself
                                        // is not stored.
                                        List<XmlElement> _LookupReplacements = Converter.GetMultiElement("FieldLookupReplacements", _FieldXML);
                                        _LookupReplacements.ForEach(delegate(XmlElement _LookupReplacement)
                                        {
                                            List<XmlElement> _FieldLookupReplacements = Converter.GetMultiElement("FieldLookupReplacement", _LookupReplacement);
                                            _FieldLookupReplacements.ForEach(delegate(XmlElement _LookupReplacementItem)
                                            {
                                                string _FieldLookupReplacementKey = Converter.GetSingleElementValue("Key", "", _LookupReplacementItem);
                                                string _FieldLookupReplacementFieldName = Converter.GetSingleElementValue("FieldName", "", _LookupReplacementItem);
                                                string _FieldLookupReplacementExpression = Converter.GetSingleElementValue("FieldExpression", "", _LookupReplacementItem);
                                                if (!string.IsNullOrEmpty(_FieldLookupReplacementKey))
                                                {
                                                    _FieldObject.Lookup.ReplacementCollection.Add(new FieldObject.LookupObject.LookupReplacement(_FieldLookupReplacementFieldName, _FieldLookupReplacementExpression));
                                                    _ReplacementCount++;
                                                }
                                            });
                                        });
                                        // The replacement flag is true only when at least one item
                                        // was added during this import, even if the collection
                                        // already held entries.
                                        if (_ReplacementCount > 0)
                                        {
                                            _FieldObject.Lookup.ReplacementCollectionEnabled = true;
                                        }
                                        else
                                        {
                                            _FieldObject.Lookup.ReplacementCollectionEnabled = false;
                                        }
                                        string _FieldLookupFilterEnabled = Converter.GetSingleElementValue("FieldLookupFilterEnabled", "0", _FieldXML);
                                        string _FieldLookupFilterString = Converter.GetSingleElementValue("FieldLookupFilterString", "", _FieldXML);
                                        // The advanced filter is enabled only for "1", and the
                                        // filter text is copied verbatim.
                                        _FieldObject.Lookup.AdvanceFilterEnabled = _FieldLookupFilterEnabled == "1";
                                        _FieldObject.Lookup.AdvanceFilter = _FieldLookupFilterString;
                                        string _FieldDefaultPattern = Converter.GetSingleElementValue("FieldDefaultPattern", "", _FieldXML);
                                        string _FieldDefaultPatternEnabled = Converter.GetSingleElementValue("FieldDefaultPatternEnabled", "0", _FieldXML);
                                        string _FieldResetPattern = Converter.GetSingleElementValue("FieldResetPattern", "", _FieldXML);
                                        // Auto-increment is enabled only for "1". The default and
                                        // reset patterns are copied as given, including empty
                                        // text.
                                        _FieldObject.AutoIncrement.Enabled = _FieldDefaultPatternEnabled == "1";
                                        _FieldObject.AutoIncrement.DefaultPattern = _FieldDefaultPattern;
                                        _FieldObject.AutoIncrement.ResetPattern = _FieldResetPattern;
                                        string _FieldAggregateDetailTableIndex = Converter.GetSingleElementValue("FieldAggregateDetailTableIndex", "-1", _FieldXML);
                                        string _FieldAggregateFieldName = Converter.GetSingleElementValue("FieldAggregateFieldName", "", _FieldXML);
                                        string _FieldAggregateType = Converter.GetSingleElementValue("FieldAggregateType", "", _FieldXML);
                                        // Convert.ToInt64 throws on non-numeric text in the same
                                        // way as the lookup table index above, and "-1" is the
                                        // second argument when the element is absent.
                                        _FieldObject.DetailAggregate.DetailTableID = Convert.ToInt64(_FieldAggregateDetailTableIndex);
                                        _FieldObject.DetailAggregate.FieldName = _FieldAggregateFieldName;
                                        AggregateType _AggregateType = AggregateType.NONE;
                                        // A case-sensitive TryParse leaves the enum's zero value
                                        // in _AggregateType when the text matches no member of
                                        // AggregateType.
                                        Enum.TryParse<AggregateType>(_FieldAggregateType, out _AggregateType);
                                        _FieldObject.DetailAggregate.Aggregate = _AggregateType;
                                    }
                                });
                                // Runs once per table after all of its fields have been edited,
                                // passing the edited table together with the snapshot taken before
                                // the edits.
                                _BookConnection.UpdateTableSchema(_TableObject, _Table);
                            }
                        });
                    }
                }
            }
        }
        /// <summary>
        /// import layout list
        /// </summary>
        /// <param name="pFile"></param>
        public void ImportLayoutList(string pFile)
        {
            // Uses the same guard as the other imports: it needs an open connection and at least
            // one table in the book.
            if (_BookConnection != null)
            {
                if (_BookObject.TableCollection.Count > 0)
                {
                    XmlDocument _Document = new XmlDocument();
                    _Document.XmlResolver = null;
                    _Document.Load(pFile);
                    _BookObject.TableCollection.ForEach(delegate(EvlaVia.BookCore.Book.TableObject _TableObject)
                    {
                        // At most one MainLayout element is used per table, selected by TableIndex
                        // equal to the table's ID.
                        XmlElement _MainLayout = Converter.GetSingleElement(string.Format("Layouts/MainLayout[TableIndex={0}]", _TableObject.ID), _Document.DocumentElement);
                        if (_MainLayout != null)
                        {
                            string _CardLayout = Converter.GetSingleElementValue("CardLayout", "", _MainLayout);
                            string _GridLayout = Converter.GetSingleElementValue("GridLayout", "", _MainLayout);
                            string _WizardLayout = Converter.GetSingleElementValue("WizardLayout", "", _MainLayout);
                            // Each of the three layouts is saved on its own, and only when its
                            // text is present. The property name passed to AddProperty must match
                            // the name passed to SaveTableSetting.
                            if (!string.IsNullOrEmpty(_CardLayout))
                            {
                                _TableObject.AddProperty<byte[]>("cardlayout", Convert.FromBase64String(_CardLayout));
                                _BookConnection.SaveTableSetting(_TableObject, "cardlayout");
                            }
                            if (!string.IsNullOrEmpty(_GridLayout))
                            {
                                _TableObject.AddProperty<byte[]>("gridlayout", Convert.FromBase64String(_GridLayout));
                                _BookConnection.SaveTableSetting(_TableObject, "gridlayout");
                            }
                            if (!string.IsNullOrEmpty(_WizardLayout))
                            {
                                // The wizard layout is stored under "wizard_layout", with an
                                // underscore, unlike the other two keys.
                                _TableObject.AddProperty<byte[]>("wizard_layout", Convert.FromBase64String(_WizardLayout));
                                _BookConnection.SaveTableSetting(_TableObject, "wizard_layout");
                            }
                        }

                        // Named card layouts for this table. Each one with non-empty Card text
                        // becomes a CardLayoutItem holding the decoded bytes, and its name may be
                        // empty.
                        List<XmlElement> _LayoutXMLList=Converter.GetMultiElement(string.Format("Layouts/Layout[TableIndex={0}]", _TableObject.ID), _Document.DocumentElement);
                        if (_LayoutXMLList != null && _LayoutXMLList.Count > 0)
                        {
                            List<EvlaVia.BookWindows.Layout.CardLayoutItem> _CardLayoutCollection=new List<EvlaVia.BookWindows.Layout.CardLayoutItem>();
                            _LayoutXMLList.ForEach(delegate(XmlElement _LayoutItemXML)
                            {
                                string _Name = Converter.GetSingleElementValue("Name", "", _LayoutItemXML);
                                string _CardLayout = Converter.GetSingleElementValue("Card", "", _LayoutItemXML);
                                if (!string.IsNullOrEmpty(_CardLayout))
                                {
                                    EvlaVia.BookWindows.Layout.CardLayoutItem _CardLayoutItem = new EvlaVia.BookWindows.Layout.CardLayoutItem();
                                    _CardLayoutItem.Name = _Name;
                                    _CardLayoutItem.Data = Convert.FromBase64String(_CardLayout);
                                    _CardLayoutCollection.Add(_CardLayoutItem);
                                }
                            });
                            // The named layouts are saved only when at least one item exists, as a
                            // single serialized list under "cardlayoutlist". Otherwise the
                            // existing setting is left as it was.
                            if (_CardLayoutCollection.Count > 0)
                            {
                                byte[] _LayoutData = EvlaVia.BookCore.Common.Utilities.Serialize<List<EvlaVia.BookWindows.Layout.CardLayoutItem>>(_CardLayoutCollection, false);
                                _TableObject.AddProperty<byte[]>("cardlayoutlist", _LayoutData);
                                _BookConnection.SaveTableSetting(_TableObject, "cardlayoutlist");
                            }
                        }
                    });
                    // The shortcut lists are imported once, after all tables. Index 0 reads the
                    // top list and index 1 the bottom list, and each index is written into its own
                    // setting key.
                    ImportShortcutItem(_Document, "DragItems/DragItemList/Item", 0);
                    ImportShortcutItem(_Document, "DragItems/DragItemListBottom/Item", 1);

                }
            }
        }
        /// <summary>
        /// import shortcut items
        /// </summary>
        /// <param name="pDocument"></param>
        /// <param name="pKey"></param>
        /// <param name="pIndex"></param>
        private void ImportShortcutItem(XmlDocument pDocument, string pKey, int pIndex)
        {
            // Builds the items for one shortcut panel, in document order, from the elements that
            // pKey selects.
            List<EvlaVia.BookWindows.Book.BookPanel.PanelShortcutItem> _ShortcutItemCollection = new List<EvlaVia.BookWindows.Book.BookPanel.PanelShortcutItem>();
            
            List<XmlElement> _DragItemXMLList = Converter.GetMultiElement(pKey, pDocument.DocumentElement);
            _DragItemXMLList.ForEach(delegate(XmlElement _DragItemXML)
            {
                GenerateShortcutItem(_ShortcutItemCollection, _DragItemXML);
            });
            // An empty panel saves nothing, so an earlier stored layout under the same key stays
            // in place.
            if (_ShortcutItemCollection.Count > 0)
            {
                byte[] _ShortcutItemBytes =
                   EvlaVia.BookCore.Common.Utilities.Serialize<EvlaVia.BookWindows.Book.BookPanel.PanelShortcutItem[]>(_ShortcutItemCollection.ToArray(), false);
                // pIndex becomes part of the key. For example, 1 gives "shortcut_layout1".
                string _BookKey = string.Format("shortcut_layout{0}", pIndex);
                _BookObject.AddProperty<byte[]>(_BookKey, _ShortcutItemBytes);
                // Saved as a book-level setting on _BookObject, not on any table.
                _BookConnection.SaveBookSetting(_BookObject, _BookKey);
            }
        }
        /// <summary>
        /// Generate Shortcut Items
        /// </summary>
        /// <param name="pShortcutItemCollection"></param>
        /// <param name="pDragItemXML"></param>
        private void GenerateShortcutItem(List<EvlaVia.BookWindows.Book.BookPanel.PanelShortcutItem> pShortcutItemCollection, XmlElement pDragItemXML)
        {
            // Copies the XML Hint element into Description and converts the images and the data
            // type, before the item is appended to the caller's list.
            EvlaVia.BookWindows.Book.BookPanel.PanelShortcutItem _DragItemData = new EvlaVia.BookWindows.Book.BookPanel.PanelShortcutItem();
            _DragItemData.Key = Converter.GetSingleElementValue("Key", "", pDragItemXML);
            _DragItemData.Caption = Converter.GetSingleElementValue("Caption", "", pDragItemXML);
            _DragItemData.Description = Converter.GetSingleElementValue("Hint", "", pDragItemXML);
            string _LargeImage = Converter.GetSingleElementValue("LargeImage", "", pDragItemXML);
            string _SmallImage = Converter.GetSingleElementValue("SmallImage", "", pDragItemXML);
            string _DataType = Converter.GetSingleElementValue("DataType", "", pDragItemXML);
            // Images are converted only when their text is present. Text that cannot be decoded
            // yields a null image rather than an error.
            if (!string.IsNullOrEmpty(_LargeImage)) _DragItemData.LargeImage = GetImageByte(_LargeImage);
            if (!string.IsNullOrEmpty(_SmallImage)) _DragItemData.SmallImage = GetImageByte(_SmallImage);
            // The DataType text decides the shortcut's plugin kind, and unknown or empty text
            // falls back to Table.
            _DragItemData.Kind = GetPluginKind(_DataType);
            pShortcutItemCollection.Add(_DragItemData);
        }

        /// <summary>
        /// Decodes base64, deserializes through the restricting binder, and re-encodes the Image
        /// with ImageConvertToByte. Malformed base64, a rejected type or any other exception
        /// returns null, and so does an object that is not an Image.
        /// </summary>
        private byte[] GetImageByte(string pImageString)
        {
            try
            {
                using (MemoryStream _Stream = new MemoryStream(System.Convert.FromBase64String(pImageString)))
                {
                    BinaryFormatter _ImageFormat = new BinaryFormatter();
                    _ImageFormat.Binder = new ImageSerializationBinder();
                    Image _Image = _ImageFormat.Deserialize(_Stream) as Image;
                    if (_Image != null)
                    {
                        return EvlaVia.BookCore.Common.Utilities.ImageConvertToByte(_Image);
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Matches pType against the PluginKind member names without regard to case. For example,
        /// "TABLE" gives Table, and text matching no member, including an empty string, also gives
        /// Table.
        /// </summary>
        private PluginKind GetPluginKind(string pType)
        {
            PluginKind _PluginKind = PluginKind.Table;
            if (string.Compare(pType, "table", true) == 0) _PluginKind = PluginKind.Table;
            else
            {
                string[] _PluginKindNames = Enum.GetNames(typeof(PluginKind));
                for (int i = 0; i < _PluginKindNames.Length; i++)
                {
                    string _PluginKindName = _PluginKindNames[i];
                    if (string.Compare(_PluginKindName, pType, true) == 0)
                    {
                        _PluginKind = (PluginKind)Enum.Parse(typeof(PluginKind), _PluginKindName);
                        break;
                    }
                }
            }
            return _PluginKind;
        }

        /// <summary>
        /// Follows the same base64-free deserialization path as GetImageByte, but returns the Image
        /// itself. Any failure, or an object that is not an Image, yields null.
        /// </summary>
        private Image ConvertToImage(byte[] pByte)
        {
            try
            {
                using (MemoryStream _Stream = new MemoryStream(pByte))
                {
                    BinaryFormatter _ImageFormat = new BinaryFormatter();
                    _ImageFormat.Binder = new ImageSerializationBinder();
                    object _ImageObject = _ImageFormat.Deserialize(_Stream);
                    return _ImageObject as Image;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Closes the connection only if OpenBook created one. The field is not cleared afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_BookConnection != null)
            {
                _BookConnection.Close();
            }
        }

        /// <summary>
        /// limits deserialization to image types
        /// </summary>
        private sealed class ImageSerializationBinder : SerializationBinder
        {
            /// <summary>
            /// Called for each type named in the stream. The assembly name must start with
            /// "System.Drawing," (the comma excludes longer names such as System.Drawing.Common),
            /// and the type must be exactly Bitmap or Metafile. Anything else throws
            /// SerializationException, which every caller in this class catches.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (assemblyName != null && assemblyName.StartsWith("System.Drawing,", StringComparison.OrdinalIgnoreCase) &&
                    (typeName == "System.Drawing.Bitmap" || typeName == "System.Drawing.Imaging.Metafile"))
                {
                    // Type.GetType with throwOnError set to false returns null when the
                    // assembly-qualified name cannot be loaded.
                    return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
