/*
 * Builds a small SQLite book through the stub connection, runs one BookFromXml import on inline
 * XML, then checks the result either with raw SQL or by reopening the book and reading its table
 * objects. Each test makes its own temporary book with MakeBook, so no test sees another's data.
 * The tests cover the layout-list, field-type and image-gallery imports, and also how the
 * command-line converter fails when its input is not XML.
 */
namespace Converter22.Tests
{
    #region Using Directives

    using EvlaVia.BookCore.Book;
    using EvlaVia.BookCore.Book.BookDB.VistaDBBook;
    using EvlaVia.BookCore.Book.Plugin;
    using EvlaVia.BookWindows.Book.BookPanel;
    using EvlaVia.BookWindows.Editor.Image;
    using EvlaVia.BookWindows.Layout;

    using Microsoft.Data.Sqlite;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    using Xunit;

    #endregion

    public class BookTests
    {
        #region Methods

        /// <summary>
        /// Only the file name and the read-only flag matter to the stub, so the empty user,
        /// password and key arguments have no effect.
        /// </summary>
        private static VistaDBBookConnection Connect(string pBook)
        {
            VistaDBBookConnection _Connection = new VistaDBBookConnection();
            _Connection.Init(pBook, "", "", "", false, ConnectionType.OpenOrCreate);
            return _Connection;
        }

        /// <summary>
        /// Returns the path of a new book that has the stub schema and holds the rows that
        /// pStatements add.
        /// </summary>
        private static string MakeBook(params string[] pStatements)
        {
            string _File = ConverterTests.TempFile("book.db", null);
            VistaDBBookConnection _Connection = Connect(_File);
            // Open on a writable connection creates _tables, _fields and _settings if they are
            // missing, so it must run before the statements that insert into them. Open closes its
            // own connection on return, so each statement below then opens and closes the file on
            // its own.
            _Connection.Open();
            foreach (string _SQL in pStatements) _Connection.GetCommand(_SQL).ExecuteNonQuery(_Connection);
            return _File;
        }

        /// <summary>
        /// Reads straight from the file with Microsoft.Data.Sqlite instead of through the stub, and
        /// returns the first column of the first row. Pooling is off so that disposing the
        /// connection really closes the file. Microsoft.Data.Sqlite returns INTEGER values as long
        /// and BLOB values as byte[], which is why the asserts compare with 6L and with byte
        /// arrays.
        /// </summary>
        private static object Scalar(string pBook, string pSQL)
        {
            using (SqliteConnection _Connection = new SqliteConnection("Data Source=" + pBook + ";Pooling=False"))
            {
                _Connection.Open();
                SqliteCommand _Command = _Connection.CreateCommand();
                _Command.CommandText = pSQL;
                return _Command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Each call gets its own BookFromXml, opened on pBook and disposed once pImport has run
        /// against a temporary file that holds pXml.
        /// </summary>
        private static void Import(string pBook, string pXml, Action<BookFromXml, string> pImport)
        {
            using (BookFromXml _BookFromXml = new BookFromXml())
            {
                _BookFromXml.OpenBook(pBook);
                pImport(_BookFromXml, ConverterTests.TempFile("in.xml", pXml));
            }
        }

        /// <summary>
        /// A Bitmap of the given size, serialized with BinaryFormatter and encoded as base64, to
        /// use as the LargeImage text of a drag item.
        /// </summary>
        private static string SerializedBitmap(int pWidth, int pHeight)
        {
            using (Bitmap _Bitmap = new Bitmap(pWidth, pHeight))
            using (MemoryStream _Stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(_Stream, _Bitmap);
                return Convert.ToBase64String(_Stream.ToArray());
            }
        }

        [Fact]
        public void LayoutListImportsLayoutsAndShortcuts()
        {
            // Table 1 gets a main layout with card, grid and wizard parts. Table 2 gets two named
            // layouts, of which only Small has a card. The top drag list has one schedule item
            // with an image, and the bottom list has one item whose data type is unknown.
            string _Book = MakeBook("insert into _tables values(1, 'Clients'), (2, 'Orders')");
            string _Xml = "<Export><Layouts>" +
                "<MainLayout><TableIndex>1</TableIndex><CardLayout>AQ==</CardLayout><GridLayout>Ag==</GridLayout><WizardLayout>Aw==</WizardLayout></MainLayout>" +
                "<Layout><TableIndex>2</TableIndex><Name>Small</Name><Card>BA==</Card></Layout>" +
                "<Layout><TableIndex>2</TableIndex><Name>GridOnly</Name><Grid>BQ==</Grid></Layout></Layouts>" +
                "<DragItems><DragItemList><Item><Key>k1</Key><Caption>Clients</Caption><Hint>All clients</Hint><LargeImage>" + SerializedBitmap(32, 24) +
                "</LargeImage><DataType>schedule</DataType></Item></DragItemList>" +
                "<DragItemListBottom><Item><Key>k2</Key><DataType>unknown</DataType></Item></DragItemListBottom></DragItems></Export>";

            // The import runs twice on the same XML so that the count check below can show that a
            // second run replaces the stored settings and adds no new rows.
            Import(_Book, _Xml, (_Import, _File) => _Import.ImportLayoutList(_File));
            Import(_Book, _Xml, (_Import, _File) => _Import.ImportLayoutList(_File));

            // Six setting rows in total after both runs, the same number a single run would leave.
            Assert.Equal(6L, Scalar(_Book, "select count(*) from _settings"));
            Assert.Equal(new byte[] { 1 }, Scalar(_Book, "select SET_Value from _settings where SET_TBL_Index = 1 and SET_Key = 'cardlayout'"));
            Assert.Equal(new byte[] { 3 }, Scalar(_Book, "select SET_Value from _settings where SET_TBL_Index = 1 and SET_Key = 'wizard_layout'"));
            // Only Small appears in table 2's card layout list, so a layout without a Card element
            // is left out of that list.
            CardLayoutItem _Card = Assert.Single(ConverterTests.Read<List<CardLayoutItem>>((byte[])Scalar(_Book, "select SET_Value from _settings where SET_TBL_Index = 2 and SET_Key = 'cardlayoutlist'")));
            Assert.Equal("Small", _Card.Name);
            Assert.Equal(new byte[] { 4 }, _Card.Data);
            // SET_TBL_Index -1 is the book-level key that SaveBookSetting writes. shortcut_layout0
            // holds the top drag list and shortcut_layout1 the bottom one.
            PanelShortcutItem _Item = Assert.Single(ConverterTests.Read<PanelShortcutItem[]>((byte[])Scalar(_Book, "select SET_Value from _settings where SET_TBL_Index = -1 and SET_Key = 'shortcut_layout0'")));
            Assert.Equal(new[] { "k1", "Clients", "All clients" }, new[] { _Item.Key, _Item.Caption, _Item.Description });
            // The data type text schedule maps to PluginKind.Schedule, and Hint is stored as
            // Description.
            Assert.Equal(PluginKind.Schedule, _Item.Kind);
            // The serialized bitmap must come out as bytes that Image.FromStream can load, with
            // the size it was made with.
            using (Image _Image = Image.FromStream(new MemoryStream(_Item.LargeImage)))
            {
                Assert.Equal(new Size(32, 24), _Image.Size);
            }
            // The unknown data type of the bottom item falls back to PluginKind.Table.
            Assert.Equal(PluginKind.Table, Assert.Single(ConverterTests.Read<PanelShortcutItem[]>((byte[])Scalar(_Book, "select SET_Value from _settings where SET_TBL_Index = -1 and SET_Key = 'shortcut_layout1'"))).Kind);
        }

        /// <summary>
        /// Needs mono on the path and Converter22.exe in the test assembly's base directory. The
        /// arguments are the input file, the book, the import kind and the log file, in that order.
        /// </summary>
        [Fact]
        public void ExeLogsAndFailsOnInputThatIsNotXml()
        {
            string _Book = MakeBook("insert into _tables values(1, 'Clients')");
            string _Input = ConverterTests.TempFile("in.xml", "not xml");
            string _Log = _Input + ".log";
            ProcessStartInfo _Start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{2}\" book_layout_list \"{3}\"", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Converter22.exe"), _Input, _Book, _Log));
            _Start.UseShellExecute = false;

            using (Process _Process = Process.Start(_Start))
            {
                // WaitForExit returns false if the process is still running after 60000 ms (one
                // minute), which fails the test instead of letting it hang.
                Assert.True(_Process.WaitForExit(60000));
                Assert.Equal(1, _Process.ExitCode);
            }
            // Besides the exit code of 1, the failure must leave this marker for the layout import
            // in the log file.
            Assert.Contains("(ver22) ex:layout", File.ReadAllText(_Log));
        }

        /// <summary>
        /// Every field this builds names table 1, and pMore is placed unchanged inside the Field
        /// element, after the control class name.
        /// </summary>
        private static string FieldXml(string pName, string pType, string pClass, string pMore)
        {
            return string.Format("<Field><TableIndex>1</TableIndex><FieldName>{0}</FieldName><FieldType>{1}</FieldType><FieldControlEnabled>1</FieldControlEnabled>" +
                "<FieldControlClassName>{2}</FieldControlClassName>{3}</Field>",
                pName, pType, pClass, pMore);
        }

        [Fact]
        public void FieldTypeSetsTheListedFields()
        {
            // The three fields start as Text with no INF_Settings, so ReadTable gives each of them
            // a fresh FieldObject.
            string _Book = MakeBook("insert into _tables values(1, 'Clients')",
                "insert into _fields(INF_TBL_Index, INF_FieldName, INF_Type) values(1, 'Title', 'Text'), (1, 'Notes', 'Text'), (1, 'Body', 'Text')");
            string _StringList = "EvlaVia.BookWindows.Editor.String.StringListEditor";
            string _RichText = "EvlaVia.BookWindows.Editor.Memo.RichTextEditor";
            string _RichTextMenu = "EvlaVia.BookWindows.Editor.Memo.RichTextMenuEditor";

            // Title carries every section the import handles: an expression, string-list options,
            // a lookup into table 2 with one mapping and one replacement, a default pattern and a
            // detail aggregate. Notes names RichTextEditor but lists options only for that class.
            // Body names RichTextMenuEditor and lists options for both classes.
            Import(_Book, "<Export><Fields>" + FieldXml("Title", "String", _StringList,
                "<FieldExpressionType>Expression</FieldExpressionType><FieldExpressionString>[A]+1</FieldExpressionString>" +
                "<FieldControlOptionsCollection><Editor><Class>" + _StringList + "</Class><Options><Item><Caption>Yes</Caption><Checked>True</Checked><Value>Y</Value></Item>" +
                "<Item><Caption>No</Caption><Value>N</Value></Item></Options></Editor></FieldControlOptionsCollection>" +
                "<FieldLookupEnabled>1</FieldLookupEnabled><FieldLookupTableIndex>2</FieldLookupTableIndex><FieldLookupKeyField>Code</FieldLookupKeyField>" +
                "<FieldLookupMappings><FieldLookupMapping><Key>Name</Key><Value>Client</Value></FieldLookupMapping></FieldLookupMappings>" +
                "<FieldLookupReplacements><FieldLookupReplacement><Key>k</Key><FieldName>City</FieldName><FieldExpression>[Town]</FieldExpression></FieldLookupReplacement></FieldLookupReplacements>" +
                "<FieldDefaultPatternEnabled>1</FieldDefaultPatternEnabled><FieldDefaultPattern>A###</FieldDefaultPattern>" +
                "<FieldAggregateFieldName>Qty</FieldAggregateFieldName><FieldAggregateType>SUM</FieldAggregateType>") +
                FieldXml("Notes", "Memo", _RichText, "<FieldControlOptionsCollection><Editor><Class>" + _RichText + "</Class></Editor></FieldControlOptionsCollection>") +
                FieldXml("Body", "Memo", _RichTextMenu, "<FieldControlOptionsCollection><Editor><Class>" + _RichText + "</Class></Editor><Editor><Class>" + _RichTextMenu + "</Class></Editor></FieldControlOptionsCollection>") + "</Fields></Export>",
                (_Import, _File) => _Import.ImportFieldType(_File));

            // Reopening through the stub reads the updated INF_Type and INF_Settings back.
            // GetField matches names without regard to case.
            TableObject _Table = Assert.Single(Connect(_Book).Open().TableCollection);
            FieldObject _Title = _Table.GetField("Title");
            Assert.Equal("String", _Title.Type);
            Assert.Equal(FieldExpressType.Expression, _Title.FieldExpression.ExpressionType);
            Assert.Equal("[A]+1", _Title.FieldExpression.ExpressionString);
            Assert.True(_Title.AdvanceControl.Enabled);
            EvlaVia.BookWindows.Editor.String.StringListEditorOptions _Options = ConverterTests.Read<EvlaVia.BookWindows.Editor.String.StringListEditorOptions>(_Title.AdvanceControl.ClassOptions[_StringList]);
            Assert.Equal(new[] { "Yes", "No" }, _Options.Options.ConvertAll(_Option => _Option.Caption));
            // The second option has no Checked element and is expected to come back unchecked.
            Assert.Equal(new[] { true, false }, _Options.Options.ConvertAll(_Option => _Option.Checked));
            // A lookup that is enabled and gives a table index becomes a Table lookup with that
            // table's ID.
            Assert.Equal(LookupType.Table, _Title.Lookup.SourceType);
            Assert.Equal(2, _Title.Lookup.TableID);
            Assert.Equal("Client", _Title.Lookup.DisplayFieldCollection["Name"]);
            Assert.True(_Title.Lookup.ReplacementCollectionEnabled);
            Assert.Equal("[Town]", Assert.Single(_Title.Lookup.ReplacementCollection).FieldExpression);
            Assert.True(_Title.AutoIncrement.Enabled);
            Assert.Equal("A###", _Title.AutoIncrement.DefaultPattern);
            // The name is written out in full because the stubs define two enums called
            // AggregateType. The detail aggregate uses the editor one, whose members are in
            // capitals.
            Assert.Equal(EvlaVia.BookWindows.Editor.AggregateType.SUM, _Title.DetailAggregate.Aggregate);
            Assert.Equal("Qty", _Title.DetailAggregate.FieldName);
            // The import is expected to store RichTextMenuEditor, not the RichTextEditor that
            // Notes names, both as the class and as the only options key.
            Assert.Equal(_RichTextMenu, _Table.GetField("Notes").AdvanceControl.ClassName);
            Assert.Equal(new[] { _RichTextMenu }, _Table.GetField("Notes").AdvanceControl.ClassOptions.Keys);
            // Body keeps options for both listed classes, in the order they were given.
            Assert.Equal(new[] { _RichText, _RichTextMenu }, _Table.GetField("Body").AdvanceControl.ClassOptions.Keys);
            Assert.Equal(LookupType.None, _Table.GetField("Notes").Lookup.SourceType);
        }

        [Fact]
        public void FieldTypeLeavesUnlistedFieldsAlone()
        {
            // Title exists in both tables, so the check on table 2 shows that the import only
            // touches the table named by TableIndex.
            string _Book = MakeBook("insert into _tables values(1, 'Clients'), (2, 'Orders')",
                "insert into _fields(INF_TBL_Index, INF_FieldName, INF_Type) values(1, 'Title', 'Text'), (1, 'Notes', 'Text'), (2, 'Title', 'Text')");
            // The class names N, T and X are not editor classes; the test expects them to be
            // stored as given.
            Import(_Book, "<Export><Fields>" + FieldXml("Notes", "Memo", "N", "") + "</Fields></Export>", (_Import, _File) => _Import.ImportFieldType(_File));

            // The second import leaves Notes out and adds a field with an empty name, which
            // matches no field in the book. Nothing is asserted about that field, but the import
            // must not throw on it.
            Import(_Book, "<Export><Fields>" + FieldXml("Title", "String", "T", "") + FieldXml("", "Memo", "X", "") + "</Fields></Export>", (_Import, _File) => _Import.ImportFieldType(_File));

            BookObject _BookObject = Connect(_Book).Open();
            // Tables are read in TBL_Index order, so index 0 is table 1 and index 1 is table 2.
            FieldObject _Notes = _BookObject.TableCollection[0].GetField("Notes");
            // Notes still has what the first import gave it, so a field left out of a later import
            // keeps its settings.
            Assert.Equal("Memo", _Notes.Type);
            Assert.Equal("N", _Notes.AdvanceControl.ClassName);
            Assert.Equal("T", _BookObject.TableCollection[0].GetField("Title").AdvanceControl.ClassName);
            // The Title of table 2 keeps its Text type and has no control class, because every
            // FieldXml entry names table 1.
            Assert.Equal("Text", _BookObject.TableCollection[1].GetField("Title").Type);
            Assert.Null(_BookObject.TableCollection[1].GetField("Title").AdvanceControl.ClassName);
        }

        [Fact]
        public void ImageGalleryWritesTheNamedRows()
        {
            // _tbl_1 matches the name that GetRealTableName builds for table 1. Its INTEGER
            // PRIMARY KEY gives the four rows the ids 1 to 4, in insert order.
            string _Book = MakeBook("insert into _tables values(1, 'Clients')", "create table _tbl_1(_auto_id INTEGER PRIMARY KEY, Photos BLOB)",
                "insert into _tbl_1(Photos) values(NULL), (NULL), (X'07'), (X'08')");
            // There are three gallery items: a with an image, a width and a height; empty with no
            // image; and b with an image but no size.
            string _Gallery = "<Field><Name>Photos</Name><GalleryItems>" +
                "<GalleryItem><Name>a</Name><Image>AQI=</Image><Width>4</Width><Height>3</Height></GalleryItem><GalleryItem><Name>empty</Name></GalleryItem>" +
                "<GalleryItem><Name>b</Name><Image>Aw==</Image></GalleryItem></GalleryItems></Field>";

            // Row 2 gets the same gallery with item a renamed c. Row 3 gets a plain Image with no
            // GalleryItems, and row 4 is not listed at all.
            Import(_Book, "<Export><ImageGallery><Table><Index>1</Index>" +
                "<Row><ID>1</ID><Fields>" + _Gallery + "</Fields></Row><Row><ID>2</ID><Fields>" + _Gallery.Replace(">a<", ">c<") + "</Fields></Row>" +
                "<Row><ID>3</ID><Fields><Field><Name>Photos</Name><Image>CQ==</Image></Field></Fields></Row></Table></ImageGallery></Export>",
                (_Import, _File) => _Import.ImportImageGallery(_File));

            GalleryEditor.ImageInfo[] _Images = ConverterTests.Read<GalleryEditor.ImageInfo[]>((byte[])Scalar(_Book, "select Photos from _tbl_1 where _auto_id = 1"));
            // The item without an Image is dropped, so only a and b are stored, in the order
            // given.
            Assert.Equal(new[] { "a", "b" }, Array.ConvertAll(_Images, _Image => _Image.Name));
            Assert.Equal(new byte[] { 1, 2 }, _Images[0].ImageByte);
            // Width and Height become ImageSize.
            Assert.Equal(new Size(4, 3), _Images[0].ImageSize);
            // Row 2 holds its own gallery rather than a copy of row 1's.
            Assert.Equal("c", ConverterTests.Read<GalleryEditor.ImageInfo[]>((byte[])Scalar(_Book, "select Photos from _tbl_1 where _auto_id = 2"))[0].Name);
            // A field with only a plain Image is expected to leave the existing value of row 3
            // unchanged.
            Assert.Equal(new byte[] { 7 }, Scalar(_Book, "select Photos from _tbl_1 where _auto_id = 3"));
            // Row 4 is not listed, so it keeps its original value.
            Assert.Equal(new byte[] { 8 }, Scalar(_Book, "select Photos from _tbl_1 where _auto_id = 4"));
        }

        #endregion
    }
}
