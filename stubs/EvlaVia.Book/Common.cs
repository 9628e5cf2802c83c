// Stand-in for the es-Builder product's EvlaVia.BookCore.Common (licence and serialization helpers).
namespace EvlaVia.BookCore.Common
{
    #region Using Directives

    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Runtime.Serialization.Formatters.Binary;

    #endregion

    public static class License
    {
        #region Methods

        /// <summary>
        /// There is no licence server behind the stand-in: no key is accepted.
        /// </summary>
        public static bool UpdateInfo(string pKey)
        {
            return false;
        }

        #endregion
    }

    public static class Utilities
    {
        #region Methods

        public static byte[] Serialize<T>(T pObject, bool pCompress)
        {
            using (MemoryStream _Stream = new MemoryStream())
            {
                using (Stream _Target = pCompress ? (Stream)new GZipStream(_Stream, CompressionMode.Compress, true) : _Stream)
                {
                    new BinaryFormatter().Serialize(_Target, pObject);
                }
                return _Stream.ToArray();
            }
        }

        internal static T Deserialize<T>(byte[] pData, bool pCompress)
        {
            using (MemoryStream _Stream = new MemoryStream(pData))
            {
                using (Stream _Source = pCompress ? (Stream)new GZipStream(_Stream, CompressionMode.Decompress) : _Stream)
                {
                    return (T)new BinaryFormatter().Deserialize(_Source);
                }
            }
        }

        /// <summary>
        /// Copies pObject; the stand-in's objects hold no reference to their owner TParent.
        /// </summary>
        public static T Clone<T, TParent>(T pObject, bool pCompress, bool pDeepCopy)
        {
            if (pDeepCopy) return Deserialize<T>(Serialize<T>(pObject, pCompress), pCompress);
            return (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pObject, null);
        }

        public static byte[] ImageConvertToByte(Image pImage)
        {
            using (MemoryStream _Stream = new MemoryStream())
            {
                pImage.Save(_Stream, ImageFormat.Png);
                return _Stream.ToArray();
            }
        }

        #endregion
    }
}
