/*
 * Tests for the XML-to-binary converter: each test writes XML to a fresh temp folder, runs
 * `Converter` with a type name, and reads the output back with `BinaryFormatter`. View, chart,
 * report and schedule inputs are checked for the fields they carry over. Schedule and view objects
 * also hold a second serialized object in `DesignerData`, which the tests deserialize again. The
 * last test checks that failures set exit code 1 and write no output.
 */
namespace Converter22.Tests
{
    #region Using Directives

    using EvlaVia.BookCore.Book.Plugin;
    using EvlaVia.BookWindows.Plugin.Schedule;
    using EvlaVia.BookWindows.Plugin.View;

    using System;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Forms;

    using Xunit;

    #endregion

    public class ConverterTests
    {
        #region Methods

        /// <summary>
        /// Casts the deserialized graph to T, so a payload of another type throws instead of
        /// returning null.
        /// </summary>
        internal static T Read<T>(byte[] pData)
        {
            using (MemoryStream _Stream = new MemoryStream(pData))
            {
                return (T)new BinaryFormatter().Deserialize(_Stream);
            }
        }

        internal static string TempFile(string pName, string pText)
        {
            // A GUID in "N" format gives each call its own folder, so tests never share input or
            // output files.
            string _Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Folder);
            string _File = Path.Combine(_Folder, pName);
            // With null text only the folder exists and the returned path points to no file.
            if (pText != null) File.WriteAllText(_File, pText);
            return _File;
        }

        private static T Convert<T>(string pXml, string pType)
        {
            string _Input = TempFile("in.xml", pXml);
            // The "out" folder is never created here, so the read below only succeeds if the
            // converter creates missing output directories.
            string _Output = Path.Combine(Path.GetDirectoryName(_Input), "out", "object.bin");
            new Converter(_Input, _Output, pType).StartConvert();
            return Read<T>(File.ReadAllBytes(_Output));
        }

        [Fact]
        public void ViewPutsAggregatedFieldsInGroups()
        {
            // The FieldList with an Aggregate element is expected in the group collection and the
            // plain one in the select collection.
            ViewObject _ViewObject = Convert<ViewObject>("<View><TableIndex>3</TableIndex><FieldLists>" +
                "<FieldList><FieldName>Name</FieldName><Caption>Client</Caption></FieldList>" +
                "<FieldList><FieldName>Price</FieldName><Caption>Total</Caption><Aggregate>Sum</Aggregate><Format>N2</Format></FieldList>" +
                "</FieldLists></View>", "view");
            // `DesignerData` is itself a `BinaryFormatter` payload holding the field collections.
            ViewObject.ViewFieldCollection _Fields = Read<ViewObject.ViewFieldCollection>(_ViewObject.DesignerData);

            Assert.Equal(3, _ViewObject.TableIndex);
            Assert.Equal("Client", Assert.Single(_Fields.SelectFieldCollection).Caption);
            ViewObject.ViewAggregateData _Group = Assert.Single(_Fields.GroupFieldCollection);
            Assert.Equal("Price", _Group.FieldName);
            Assert.Equal(AggregateType.Sum, _Group.Aggregate);
            Assert.Equal("N2", _Group.Format);
        }

        [Theory]
        [InlineData("chart", "ChartData")]
        [InlineData("report", "ReportData")]
        public void ChartAndReportKeepTheirDesignerData(string pType, string pElement)
        {
            // The root element name is arbitrary; only the child elements matter. The element text
            // is read into bytes, checked below as {1, 2, 3}.
            BasePluginObject _Object = Convert<BasePluginObject>(string.Format("<R><TableIndex>7</TableIndex><{0}>AQID</{0}></R>", pElement), pType);

            // Maps the runtime type to the type argument, e.g. "ChartObject" becomes "chart".
            Assert.Equal(pType, _Object.GetType().Name.Replace("Object", "").ToLowerInvariant());
            Assert.Equal(7, _Object.TableIndex);
            Assert.Equal(new byte[] { 1, 2, 3 }, _Object.DesignerData);
        }

        [Fact]
        public void ScheduleReadsMappingLabelsAndStatuses()
        {
            // The Status gives UseHatchStyle but no HatchStyle, and there is no UseStatus element;
            // this exercises the defaults asserted below.
            ScheduleObject _ScheduleObject = Convert<ScheduleObject>("<S><TableIndex>2</TableIndex><GUID>g-1</GUID>" +
                "<CaptionField>Title</CaptionField><ImageField>Photo</ImageField><ColorField>Tint</ColorField><UseLabel>1</UseLabel>" +
                "<Labels><Label><Caption>Urgent</Caption><Code>1</Code><Color>-65536</Color><UseHatchStyle>0</UseHatchStyle><HatchStyle>Cross</HatchStyle></Label></Labels>" +
                "<Statuses><Status><Caption>Busy</Caption><Code>0</Code><UseHatchStyle>1</UseHatchStyle></Status></Statuses></S>", "schedule");
            ScheduleObject.ScheduleOptions _Options = Read<ScheduleObject.ScheduleOptions>(_ScheduleObject.DesignerData);

            Assert.Equal(2, _ScheduleObject.TableIndex);
            Assert.Equal("g-1", _ScheduleObject.GUID);
            ScheduleObject.ScheduleTableMapping _Mapping = Assert.Single(_Options.Mappings);
            Assert.Equal(new[] { "Title", "Photo", "Tint" }, new[] { _Mapping.CaptionFieldName, _Mapping.ImageFieldName, _Mapping.ColorFieldName });
            Assert.True(_Options.UseCustomLabel);
            // Expected false because the input has no element enabling custom statuses.
            Assert.False(_Options.UseCustomStatus);
            ScheduleObject.ColorCaptionItem _Label = Assert.Single(_Options.CustomLabel);
            Assert.Equal(-65536, _Label.Color.ToArgb());
            Assert.False(_Label.UseHatchStyle);
            Assert.Equal(HatchStyle.Cross, _Label.HatchStyle);
            ScheduleObject.ColorCaptionItem _Status = Assert.Single(_Options.CustomStatus);
            Assert.Equal("Busy", _Status.Caption);
            Assert.True(_Status.UseHatchStyle);
            // The status has no HatchStyle element, so this is the value expected when it is
            // absent.
            Assert.Equal(HatchStyle.DarkUpwardDiagonal, _Status.HatchStyle);
        }

        /// <summary>
        /// One case pairs an existing input with an unknown type; the other pairs a known type with
        /// an input path that does not exist.
        /// </summary>
        [Theory]
        [InlineData("", "sheet")]
        [InlineData(".missing", "view")]
        public void UnknownTypeOrMissingInputFails(string pSuffix, string pType)
        {
            string _Input = TempFile("in.xml", "<View><TableIndex>1</TableIndex></View>");
            string _Output = _Input + ".bin";
            int _ExitCode;
            using (Timer _Timer = new Timer())
            {
                _Timer.Interval = 200;
                // Every 200 ms, closes all open forms so any window shown during a failed
                // conversion cannot block the test.
                _Timer.Tick += delegate { foreach (Form _Form in Application.OpenForms.Cast<Form>().ToList()) _Form.Close(); };
                _Timer.Start();
                new Converter(_Input + pSuffix, _Output, pType).StartConvert();
                _ExitCode = Environment.ExitCode;
                // Reset after capture so exit code 1 does not remain set for the test host
                // process.
                Environment.ExitCode = 0;
            }

            Assert.Equal(1, _ExitCode);
            Assert.False(File.Exists(_Output));
        }

        #endregion
    }
}
