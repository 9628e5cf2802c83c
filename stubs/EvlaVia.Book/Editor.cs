// Stand-in for the es-Builder product's field editors, layouts and book panel items (EvlaVia.BookWindows).
// The editors here are only the classes that the converter names; they draw nothing.
namespace EvlaVia.BookWindows.Editor
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    public enum AggregateType
    {
        NONE,
        COUNT,
        SUM,
        AVG,
        MAX,
        MIN
    }

    [Serializable]
    public class EditorOptions
    {
    }

    public static class EditorType
    {
        #region Properties

        /// <summary>
        /// A field's base type and the editor classes that can edit it.
        /// </summary>
        public static Dictionary<string, List<Type>> EditorList { get; } = new Dictionary<string, List<Type>>(StringComparer.OrdinalIgnoreCase)
        {
            { "String", new List<Type> { typeof(String.StringListEditor) } },
            { "Memo", new List<Type> { typeof(Memo.RichTextEditor), typeof(Memo.RichTextMenuEditor) } },
            { "Image", new List<Type> { typeof(Image.GalleryEditor) } }
        };

        /// <summary>
        /// An editor class's full name and the class of its options.
        /// </summary>
        public static Dictionary<string, Type> EditorOptionCollection { get; } = new Dictionary<string, Type>
        {
            { typeof(String.StringListEditor).FullName, typeof(String.StringListEditorOptions) },
            { typeof(Memo.RichTextEditor).FullName, typeof(EditorOptions) },
            { typeof(Memo.RichTextMenuEditor).FullName, typeof(EditorOptions) },
            { typeof(Image.GalleryEditor).FullName, typeof(EditorOptions) }
        };

        #endregion
    }
}

namespace EvlaVia.BookWindows.Editor.String
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    [Serializable]
    public class StringListOption
    {
        public string Caption { get; set; }

        public bool Checked { get; set; }

        public string Value { get; set; }
    }

    public class StringListEditor
    {
    }

    [Serializable]
    public class StringListEditorOptions : EditorOptions
    {
        public List<StringListOption> Options { get; set; } = new List<StringListOption>();
    }
}

namespace EvlaVia.BookWindows.Editor.Memo
{
    public class RichTextEditor
    {
    }

    public class RichTextMenuEditor
    {
    }
}

namespace EvlaVia.BookWindows.Editor.Image
{
    #region Using Directives

    using System;
    using System.Drawing;

    #endregion

    public class GalleryEditor
    {
        [Serializable]
        public class ImageInfo
        {
            public string Name { get; set; }

            public byte[] ImageByte { get; set; }

            public Size ImageSize { get; set; }
        }
    }
}

namespace EvlaVia.BookWindows.Layout
{
    using System;

    [Serializable]
    public class CardLayoutItem
    {
        public string Name { get; set; }

        public byte[] Data { get; set; }
    }
}

namespace EvlaVia.BookWindows.Book.BookPanel
{
    #region Using Directives

    using EvlaVia.BookCore.Book.Plugin;

    using System;

    #endregion

    [Serializable]
    public class PanelShortcutItem
    {
        public string Key { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public byte[] LargeImage { get; set; }

        public byte[] SmallImage { get; set; }

        public PluginKind Kind { get; set; }
    }
}
