// Stand-in for the es-Builder product's plug-in objects (EvlaVia.BookCore.Book.Plugin, EvlaVia.BookWindows.Plugin.*).
namespace EvlaVia.BookCore.Book.Plugin
{
    #region Using Directives

    using System;

    #endregion

    public enum PluginKind
    {
        Table,
        View,
        Chart,
        Report,
        Schedule
    }

    [Serializable]
    public class BasePluginObject
    {
        #region Properties

        public long TableIndex { get; set; }

        public byte[] DesignerData { get; set; }

        public string GUID { get; private set; }

        #endregion

        #region Methods

        public void SetGUID(string pGUID)
        {
            GUID = pGUID;
        }

        #endregion
    }
}

namespace EvlaVia.BookWindows.Plugin.View
{
    #region Using Directives

    using EvlaVia.BookCore.Book.Plugin;

    using System;
    using System.Collections.Generic;

    #endregion

    public enum AggregateType
    {
        None,
        Count,
        Sum,
        Average,
        Max,
        Min
    }

    [Serializable]
    public class ViewObject : BasePluginObject
    {
        #region Nested Types

        [Serializable]
        public class ViewAggregateData
        {
            public ViewAggregateData(string pFieldName, string pCaption, AggregateType pAggregate, string pFormat)
            {
                FieldName = pFieldName;
                Caption = pCaption;
                Aggregate = pAggregate;
                Format = pFormat;
            }

            public string FieldName { get; set; }

            public string Caption { get; set; }

            public AggregateType Aggregate { get; set; }

            public string Format { get; set; }
        }

        [Serializable]
        public class ViewFieldCollection
        {
            public List<ViewAggregateData> SelectFieldCollection { get; } = new List<ViewAggregateData>();

            public List<ViewAggregateData> GroupFieldCollection { get; } = new List<ViewAggregateData>();
        }

        #endregion
    }
}

namespace EvlaVia.BookWindows.Plugin.Chart
{
    using System;

    [Serializable]
    public class ChartObject : EvlaVia.BookCore.Book.Plugin.BasePluginObject
    {
    }
}

namespace EvlaVia.BookWindows.Plugin.Report
{
    using System;

    [Serializable]
    public class ReportObject : EvlaVia.BookCore.Book.Plugin.BasePluginObject
    {
    }
}

namespace EvlaVia.BookWindows.Plugin.Schedule
{
    #region Using Directives

    using EvlaVia.BookCore.Book.Plugin;

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    #endregion

    [Serializable]
    public class ScheduleObject : BasePluginObject
    {
        #region Nested Types

        [Serializable]
        public class ScheduleTableMapping
        {
            public string CaptionFieldName { get; set; }

            public string ImageFieldName { get; set; }

            public string ColorFieldName { get; set; }
        }

        [Serializable]
        public class ColorCaptionItem
        {
            public string Caption { get; set; }

            public string Code { get; set; }

            public string MenuCaption { get; set; }

            public Color Color { get; set; }

            public bool UseHatchStyle { get; set; }

            public HatchStyle HatchStyle { get; set; }
        }

        [Serializable]
        public class ScheduleOptions
        {
            public List<ScheduleTableMapping> Mappings { get; } = new List<ScheduleTableMapping>();

            public bool UseCustomLabel { get; set; }

            public bool UseCustomStatus { get; set; }

            public List<ColorCaptionItem> CustomLabel { get; set; }

            public List<ColorCaptionItem> CustomStatus { get; set; }
        }

        #endregion
    }
}
