/*
 * Either imports layout lists, field types or image galleries into a book through BookFromXml, or
 * converts an XML description into a serialized view, chart, report or schedule object and writes
 * it as bytes to an output file. Main reads up to four positional arguments: input path, output
 * path, type keyword and an optional log path. The type keyword, compared case-insensitively,
 * picks the branch. For conversion, StartConvert loads the XML, hands it to a builder for that
 * keyword, serializes the result with Utilities.Serialize and replaces the output file. Failures
 * set the process exit code to 1 and are reported through WriteLog or Common.ShowError.
 */
namespace Converter22
{
    #region Using Directives

    using EvlaVia.BookCore.Book;
    using EvlaVia.BookCore.Book.Plugin;
    using EvlaVia.BookCore.Common;
    using EvlaVia.BookWindows.Plugin.Chart;
    using EvlaVia.BookWindows.Plugin.Report;
    using EvlaVia.BookWindows.Plugin.Schedule;
    using EvlaVia.BookWindows.Plugin.View;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;

    #endregion

    internal static class Program
    {
        #region Methods

        #region Static Methods

        [STAThread]
        private static void Main()
        {
             // Visual styles and text rendering defaults are set first, before any other Windows
             // Forms work happens.
             Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            License.UpdateInfo("YOUR-LICENSE-KEY");
            string _InputFile = "";
            string _OutputFile = "";
            string _Type = "";
            // Index 0 of the argument array is the program path, so the input is index 1. A
            // missing argument leaves an empty string. For example, a run with only input and
            // output leaves _Type as "", which falls through to conversion, where ConvertXML
            // rejects it with NotSupportedException and the exit code becomes 1.
            if (Environment.GetCommandLineArgs().Length >= 2) _InputFile = Environment.GetCommandLineArgs()[1];
            if (Environment.GetCommandLineArgs().Length >= 3) _OutputFile = Environment.GetCommandLineArgs()[2];
            if (Environment.GetCommandLineArgs().Length >= 4) _Type = Environment.GetCommandLineArgs()[3];
            // Only this optional fifth argument switches logging on; without it WriteLog writes
            // nothing.
            if (Environment.GetCommandLineArgs().Length >= 5) LogFile = Environment.GetCommandLineArgs()[4];
            
            // Only the final else branch uses this instance; the import branches work through
            // BookFromXml instead.
            Converter _Converter = new Converter(_InputFile,_OutputFile,_Type);
            // Compare with ignoreCase true returns 0 on a case-insensitive match, so
            // "BOOK_LAYOUT_LIST" also selects this branch. In the import branches the output path
            // names the book to open and the input path is the import source, which is the reverse
            // of the roles in conversion.
            if (string.Compare("book_layout_list",_Type,true) == 0)
            {
                //用來匯入book套版
                try
                {
                    BookFromXml _BookFromXml = new BookFromXml();
                    // Each import branch opens the book at the output path first, then imports
                    // from the input path.
                    _BookFromXml.OpenBook(_OutputFile);
                    _BookFromXml.ImportLayoutList(_InputFile);
                }
                catch (Exception ex)
                {
                    // The error text goes only to the log, so with no log path this failure shows
                    // only in the exit code.
                    Environment.ExitCode = 1;
                    WriteLog("ex:layout" + ex.Message);
                }
            }
            else if (string.Compare("book_field_type", _Type, true) == 0)
            {
                //用來匯入book欄位類型
                try
                {
                    BookFromXml _BookFromXml = new BookFromXml();
                    _BookFromXml.OpenBook(_OutputFile);
                    _BookFromXml.ImportFieldType(_InputFile);
                }
                catch (Exception ex)
                {
                    Environment.ExitCode = 1;
                    WriteLog("ex:fieldtype" + ex.Message);
                }
            }
            else if (string.Compare("book_image_gallery", _Type, true) == 0)
            {
                //用來匯入對應的影像指令
                try
                {
                    BookFromXml _BookFromXml = new BookFromXml();
                    _BookFromXml.OpenBook(_OutputFile);
                    _BookFromXml.ImportImageGallery(_InputFile);
                }
                catch (Exception ex)
                {
                    Environment.ExitCode = 1;
                    WriteLog("ex:gallery" + ex.Message);
                }

            }
            else
            {
                // Any other keyword, including an empty one, comes here; ConvertXML rejects
                // keywords it does not know.
                _Converter.StartConvert();
            }

        }

        /// <summary>
        /// An empty value means logging is off; Main sets it only from the fifth argument.
        /// </summary>
        private static string LogFile = "";
        public static void WriteLog(string pMessage)
        {
            if (!string.IsNullOrEmpty(LogFile))
            {
                try
                {
                    // Each message is appended as one line with a timestamp and a fixed "(ver22)"
                    // tag. Any exception from the write is swallowed, so logging never changes the
                    // exit code or stops the run.
                    File.AppendAllText(LogFile, string.Format("[{0:yyyy/MM/dd HH:mm:ss}] (ver22) {1}\r\n", DateTime.Now, pMessage));
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

       

        #endregion
    }

    /// <summary>
    /// Holds the input path, output path and type keyword given at construction; StartConvert is
    /// the instance entry point, and the static helpers read single values and element lists by
    /// XPath.
    /// </summary>
    public class Converter
    {
        private string _InputFile = "";
        private string _OutputFile = "";
        private string _ClassType = "";

        public Converter(string pInputFile, string pOutputFile, string pClassType)
        {
            _InputFile = pInputFile;
            _OutputFile = pOutputFile;
            _ClassType = pClassType;
        }
        public void StartConvert()
        {
            // _Data stays null on any conversion failure, and that null skips the write step
            // below, so an existing output file is left in place when conversion fails.
            Byte[] _Data = null;
            if (File.Exists(_InputFile))
            {
                try
                {
                    _Data = ConvertXML(_InputFile, _ClassType);
                }
                catch (Exception ex)
                {
                    Common.ShowError(string.Format("Cannot convert the file [{0}]!\n{1}", _InputFile, ex.Message));
                    Environment.ExitCode = 1;
                }
            }
            else
            {
                Common.ShowError(string.Format("Cannot find the file [{0}]!", _InputFile));
                Environment.ExitCode = 1;
            }
            try
            {
                if (_Data != null)
                {
                    // The old output file is removed and any missing parent directories are
                    // created before the bytes are written. An empty output path makes the
                    // FileInfo constructor throw, and the catch below reports it.
                    if (File.Exists(_OutputFile)) File.Delete(_OutputFile);
                    FileInfo _File = new FileInfo(_OutputFile);
                    if (_File.Directory.Exists == false) _File.Directory.Create();

                    File.WriteAllBytes(_OutputFile, _Data);
                }
            }
            catch (Exception ex)
            {
                Common.ShowError(string.Format("Cannot convert the file [{0}]!\n{1}", _OutputFile, ex.Message));
                Environment.ExitCode = 1;
            }

        }
        /// <summary>
        /// The whole file is loaded into an XmlDocument; malformed XML throws here and is caught by
        /// StartConvert. Only the four keywords view, chart, report and schedule are accepted, in
        /// any letter case.
        /// </summary>
        private Byte[] ConvertXML(string pFile, string pType)
        {
            Byte[] _Data = null;
            XmlDocument _Document = new XmlDocument();
            _Document.Load(pFile);

            if (string.Compare(pType, "view", true) == 0)
            {
                ViewObject _ViewObject = ConvertViewObject(_Document);
                _Data = Utilities.Serialize<ViewObject>(_ViewObject, false);
            }
            else if (string.Compare(pType, "chart", true) == 0)
            {
                ChartObject _ChartObject = ConvertChartObject(_Document);
                _Data = Utilities.Serialize<ChartObject>(_ChartObject, false);
            }
            else if (string.Compare(pType, "report", true) == 0)
            {
                ReportObject _ReportObject = ConvertReportObject(_Document);
                _Data = Utilities.Serialize<ReportObject>(_ReportObject, false);
            }
            else if (string.Compare(pType, "schedule", true) == 0)
            {
                ScheduleObject _ScheduleObject = ConvertScheduleObject(_Document);
                _Data = Utilities.Serialize<ScheduleObject>(_ScheduleObject, false);
            }
            else
            {
                throw new NotSupportedException(string.Format("Unknown type [{0}]!", pType));
            }
            return _Data;            
        }

        /// <summary>
        /// TableIndex becomes -1 when its element is missing or empty. Non-numeric text makes
        /// Convert.ToInt64 throw, which fails the whole conversion.
        /// </summary>
        private ViewObject ConvertViewObject(XmlDocument pDocument)
        {
            ViewObject _ViewObject = new ViewObject();
            if (pDocument.DocumentElement != null)
            {
                _ViewObject.TableIndex = Convert.ToInt64(GetSingleElementValue("TableIndex", "-1", pDocument.DocumentElement));
                List<XmlElement> _FieldList = GetMultiElement("FieldLists/FieldList", pDocument.DocumentElement);
                if (_FieldList != null)
                {
                    ViewObject.ViewFieldCollection _ViewFieldCollection = new ViewObject.ViewFieldCollection();
                    _FieldList.ForEach((_Element) =>
                    {
                        string _FieldName = GetSingleElementValue("FieldName", "", _Element);
                        string _Caption = GetSingleElementValue("Caption", "", _Element);
                        string _Aggregate = GetSingleElementValue("Aggregate", "", _Element);
                        string _Format = GetSingleElementValue("Format", "", _Element);
                        string _Sort = GetSingleElementValue("Sort", "", _Element);
                        AggregateType _AggregateType = AggregateType.None;
                        // Enum.TryParse in this form matches a member name case-sensitively, or
                        // accepts a numeric string.
                        Enum.TryParse<AggregateType>(_Aggregate, out _AggregateType);

                        ViewObject.ViewAggregateData _AggregateData = new ViewObject.ViewAggregateData(_FieldName, _Caption, _AggregateType, _Format);

                        // Fields without an aggregate go to the select collection and aggregated
                        // fields go to the group collection; each keeps document order.
                        if (_AggregateType == AggregateType.None)
                            _ViewFieldCollection.SelectFieldCollection.Add(_AggregateData);
                        else
                            _ViewFieldCollection.GroupFieldCollection.Add(_AggregateData);


                    });

                    // The field collection is serialized on its own into DesignerData, and
                    // ConvertXML later serializes the whole ViewObject, so these bytes end up
                    // nested inside it.
                    _ViewObject.DesignerData = Utilities.Serialize<ViewObject.ViewFieldCollection>(_ViewFieldCollection,false);
                }
            }
            return _ViewObject;
        }
        /// <summary>
        /// Chart designer data is expected as base64 text. Invalid base64 makes FromBase64String
        /// throw FormatException, which StartConvert reports. When ChartData is missing or empty,
        /// DesignerData keeps the new object's default.
        /// </summary>
        private ChartObject ConvertChartObject(XmlDocument pDocument)
        {
            ChartObject _ChartObject = new ChartObject();
            if (pDocument.DocumentElement != null)
            {
                _ChartObject.TableIndex = Convert.ToInt64(GetSingleElementValue("TableIndex", "-1", pDocument.DocumentElement));
                string _ChartData = GetSingleElementValue("ChartData", "", pDocument.DocumentElement);
                if(string.IsNullOrEmpty(_ChartData) == false)
                {
                    _ChartObject.DesignerData = Convert.FromBase64String(_ChartData);
                }

            }
            return _ChartObject;
        }
        /// <summary>
        /// Follows the same rules as the chart builder: TableIndex defaults to -1 and the designer
        /// data is decoded from base64 ReportData when it is present.
        /// </summary>
        private ReportObject ConvertReportObject(XmlDocument pDocument)
        {
            ReportObject _ReportObject = new ReportObject();
            if (pDocument.DocumentElement != null)
            {
                _ReportObject.TableIndex = Convert.ToInt64(GetSingleElementValue("TableIndex", "-1", pDocument.DocumentElement));
                string _ReportData = GetSingleElementValue("ReportData", "", pDocument.DocumentElement);
                if (string.IsNullOrEmpty(_ReportData) == false)
                {
                    _ReportObject.DesignerData = Convert.FromBase64String(_ReportData);
                }

            }
            return _ReportObject;
        }
        private ScheduleObject ConvertScheduleObject(XmlDocument pDocument)
        {
            ScheduleObject _ScheduleObject = new ScheduleObject();
            if (pDocument.DocumentElement != null)
            {
                _ScheduleObject.TableIndex = Convert.ToInt64(GetSingleElementValue("TableIndex", "-1", pDocument.DocumentElement));
                // A missing or empty GUID element is passed on as "".
                _ScheduleObject.SetGUID(GetSingleElementValue("GUID", "", pDocument.DocumentElement));
                ScheduleObject.ScheduleOptions _ScheduleOptions = new ScheduleObject.ScheduleOptions();
                
                //Mapping
                ScheduleObject.ScheduleTableMapping _ScheduleTableMapping = new ScheduleObject.ScheduleTableMapping();
                // Exactly one table mapping is built, from the three field-name elements at the
                // document root.
                _ScheduleTableMapping.CaptionFieldName = GetSingleElementValue("CaptionField", "", pDocument.DocumentElement);
                _ScheduleTableMapping.ImageFieldName = GetSingleElementValue("ImageField", "", pDocument.DocumentElement);
                _ScheduleTableMapping.ColorFieldName = GetSingleElementValue("ColorField", "", pDocument.DocumentElement);
                _ScheduleOptions.Mappings.Add(_ScheduleTableMapping);

                //custom label
                _ScheduleOptions.UseCustomLabel = GetSingleElementValue("UseLabel", "0", pDocument.DocumentElement) == "1";
                // A flag is true only when the text is exactly "1"; "true", "yes" or " 1" all give
                // false.
                _ScheduleOptions.UseCustomStatus = GetSingleElementValue("UseStatus", "0", pDocument.DocumentElement) == "1";

                List<XmlElement> _LabelList = GetMultiElement("Labels/Label", pDocument.DocumentElement);
                if (_LabelList != null)
                {
                    // A fresh list is assigned whenever this branch runs, so no Label elements
                    // leaves an empty list rather than the options' default.
                    _ScheduleOptions.CustomLabel = new List<ScheduleObject.ColorCaptionItem>();
                    _LabelList.ForEach((_Element) =>
                    {
                        ScheduleObject.ColorCaptionItem _LabelItem = new ScheduleObject.ColorCaptionItem();
                        _LabelItem.Caption = GetSingleElementValue("Caption", "", _Element);
                        _LabelItem.Code = GetSingleElementValue("Code", "", _Element);
                        _LabelItem.MenuCaption = GetSingleElementValue("MenuCaption", "", _Element);
                        // The colour is a signed 32-bit ARGB integer, read from the high byte down
                        // as alpha, red, green, blue. The default "0" gives fully transparent
                        // black, and "-16777216" (0xFF000000) gives opaque black. Text above Int32
                        // range, such as "4278190080", makes Convert.ToInt32 throw.
                        _LabelItem.Color = Color.FromArgb(Convert.ToInt32(GetSingleElementValue("Color", "0", _Element)));
                        _LabelItem.UseHatchStyle = GetSingleElementValue("UseHatchStyle", "0", _Element) == "1";
                        HatchStyle _HatchStyle = HatchStyle.DarkUpwardDiagonal;
                        // TryParse overwrites the out value even when it fails, so the fallback is
                        // assigned again explicitly. A missing or unknown HatchStyle therefore
                        // ends up as DarkUpwardDiagonal.
                        if (!Enum.TryParse<HatchStyle>(GetSingleElementValue("HatchStyle", "", _Element), out _HatchStyle)) _HatchStyle = HatchStyle.DarkUpwardDiagonal;
                        _LabelItem.HatchStyle = _HatchStyle;
   
                        _ScheduleOptions.CustomLabel.Add(_LabelItem);
                    });
                }

                //custom status
                List<XmlElement> _StatusList = GetMultiElement("Statuses/Status", pDocument.DocumentElement);
                if (_StatusList != null)
                {
                    _ScheduleOptions.CustomStatus = new List<ScheduleObject.ColorCaptionItem>();
                    // Status items follow the same parsing and defaults as the labels above,
                    // including the colour and hatch fallbacks.
                    _StatusList.ForEach((_Element) =>
                    {
                        ScheduleObject.ColorCaptionItem _StatusItem = new ScheduleObject.ColorCaptionItem();
                        _StatusItem.Caption = GetSingleElementValue("Caption", "", _Element);
                        _StatusItem.Code = GetSingleElementValue("Code", "", _Element);
                        _StatusItem.MenuCaption = GetSingleElementValue("MenuCaption", "", _Element);
                        _StatusItem.Color = Color.FromArgb(Convert.ToInt32(GetSingleElementValue("Color", "0", _Element)));
                        _StatusItem.UseHatchStyle = GetSingleElementValue("UseHatchStyle", "0", _Element) == "1";
                        HatchStyle _HatchStyle = HatchStyle.DarkUpwardDiagonal;
                        if (!Enum.TryParse<HatchStyle>(GetSingleElementValue("HatchStyle", "", _Element), out _HatchStyle)) _HatchStyle = HatchStyle.DarkUpwardDiagonal;
                        _StatusItem.HatchStyle = _HatchStyle;
                        _ScheduleOptions.CustomStatus.Add(_StatusItem);
                    });
                }


                // The assembled options, with the mapping, flags, labels and statuses, are
                // serialized into DesignerData.
                _ScheduleObject.DesignerData = Utilities.Serialize<ScheduleObject.ScheduleOptions>(_ScheduleOptions, false);
            }
            return _ScheduleObject;
        }

        #region helper

        /// <summary>
        /// Returns pDefault both when the element is absent and when its text is empty, so
        /// &lt;Caption/&gt; and a missing Caption both give "". InnerText joins the text of all
        /// descendants, and whitespace-only text counts as non-empty and is returned unchanged.
        /// </summary>
        public static string GetSingleElementValue(string pName, string pDefault, XmlElement pRoot)
        {
            XmlElement _Element = GetSingleElement(pName, pRoot);
            if (_Element == null)
            {
                return pDefault;
            }
            else
            {
                if (!string.IsNullOrEmpty(_Element.InnerText))
                {
                    return _Element.InnerText;
                }
                else
                {
                    return pDefault;
                }

            }
        }
        /// <summary>
        /// pName is an XPath evaluated relative to pRoot. A missing match, or a match that is not
        /// an element, yields null.
        /// </summary>
        public static XmlElement GetSingleElement(string pName, XmlElement pRoot)
        {
            return pRoot.SelectSingleNode(pName) as XmlElement;
        }
        public static List<XmlElement> GetMultiElement(string pName, XmlElement pRoot)
        {
            // No match gives an empty list. Cast throws InvalidCastException if the XPath selects
            // a non-element node, such as an attribute.
            return pRoot.SelectNodes(pName).Cast<XmlElement>().ToList();
        }
        #endregion
    }
}
