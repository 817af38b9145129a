/*
 * Holds a picture size as a width and a height, and converts it to and from four forms: a text
 * name such as "CIF" or "1280X720", the numbered OldPictureFormat codes, a compact binary record,
 * and XML attributes. The string constructor and Text mirror each other, both for the four named
 * CIF sizes and for the width-X-height pattern with an uppercase X. In the binary form, one size
 * is two 32-bit values and an array is a 32-bit count followed by those pairs. A private size
 * table gives the codes their dimensions, and both the OldPictureFormat property and its
 * constructor use it.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;


namespace GalvoRia.Realtime.BaseTypes.Structs
{
    [Serializable]
    public struct PictureFormat
    {

        /// <summary>
        /// XmlSerializer writes these fields as attributes; the binary forms write W before H.
        /// </summary>
        [XmlAttribute]
        public uint W;
        [XmlAttribute]
        public uint H;

        /// <summary>
        /// The named CIF sizes are matched exactly and case-sensitively; anything else is parsed as
        /// a width, then "X", then a height.
        /// </summary>
        public PictureFormat(string s)
        {
            if (s == "4CIF")
            {
                W = 704;
                H = 576;
            }
            else if (s == "2CIF")
            {
                W = 704;
                H = 288;
            }
            else if (s == "CIF")
            {
                W = 352;
                H = 288;
            }
            else if (s == "QCIF")
            {
                W = 176;
                H = 144;
            }
            else
            {
                try
                {
                    // This splits on uppercase X only. "1280X720" gives 1280 and 720, and extra
                    // parts such as the 3 in "1X2X3" are ignored. "1280x720" yields a single part,
                    // so reading index 1 throws and the catch sets 0x0.
                    string[] pictureSizes = s.Split(new Char[] { 'X' });
                    W = Convert.ToUInt32(pictureSizes[0]);
                    H = Convert.ToUInt32(pictureSizes[1]);
                }
                catch
                {
                    // Null input, non-numbers, negatives and values above uint.MaxValue all end
                    // here as 0x0 rather than as an exception.
                    W = 0;
                    H = 0;
                }

            }
        }

        public string Text
        {
            get
            {
                // The checks run in the same order as in the constructor, so new
                // PictureFormat(pf.Text) rebuilds pf; a 0x0 size reads "0X0".
                if (W == 704 && H == 576) return "4CIF";
                else if (W == 704 && H == 288) return "2CIF";
                else if (W == 352 && H == 288) return "CIF";
                else if (W == 176 && H == 144) return "QCIF";
                else return W.ToString() + "X" + H.ToString();
            }
        }

        /// <summary>
        /// Десериализатор из потока.
        /// </summary>
        /// <param name="reader">Будем читать отсюда.</param>
        public PictureFormat(BinaryReader reader)
        {
            // This consumes exactly 8 bytes, W then H, matching ToByteArray; a short stream throws
            // EndOfStreamException.
            W = reader.ReadUInt32();
            H = reader.ReadUInt32();
        }



        /// <summary>
        /// Сериализатор в поток.
        /// </summary>
        /// <param name="writer">Будем писать сюда.</param>
        public void ToByteArray(BinaryWriter writer)
        {
            writer.Write(W);
            writer.Write(H);
        }



        /// <summary>
        /// Сериализатор массива PictureFormat.
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static byte[] PictureFormatArrayToByteArray(PictureFormat[] buf)
        {
            // The layout is an int32 count, then 8 bytes per element, so two formats give 4 + 16 =
            // 20 bytes. A null array returns null, and an empty array gives the 4-byte count
            // alone.
            if (buf == null) return null;
            int dim = buf.Length;
            byte[] new_buf = null;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter bw = new BinaryWriter(ms);
                // Запишем размерность 
                bw.Write(dim);
                // Запишем все элементы массива.
                for (int i = 0; i < dim; i++)
                {
                    buf[i].ToByteArray(bw);
                }
                new_buf = ms.ToArray();
            }
            return new_buf;
        }

        /// <summary>
        /// Десериализатор массива PictureFormat.
        /// </summary>
        /// <param name="buf"></param>
        /// <returns></returns>
        public static PictureFormat[] ByteArrayToPictureFormatArray(byte[] buf)
        {
            if (buf == null) return null;
            PictureFormat[] result = null;
            try
            {
                using (MemoryStream ms = new MemoryStream(buf))
                {
                    BinaryReader br = new BinaryReader(ms);
                    // Считаем размерность.
                    int dim = br.ReadInt32();
                    // Каждый элемент занимает 8 байт (W и H).
                    if (dim < 0 || dim > (ms.Length - ms.Position) / 8)
                        return null;
                    // The bound check above rejects a negative or oversized count before anything
                    // is allocated. In a 20-byte buffer, 16 bytes remain after the count, so at
                    // most 2 elements are accepted and a count of 3 returns null.
                    result = new PictureFormat[dim];
                    // Cчитаем все элементы массива.
                    for (int i = 0; i < dim; i++)
                    {
                        result[i] = new PictureFormat(br);
                    }
                }
            }
            catch
            {
                // A buffer shorter than the 4-byte count, or any other read failure, returns null
                // instead of throwing.
                result = null;
            }
            return result;
        }

        /// <summary>
        /// This compares both dimensions; Equal below gives the same result.
        /// </summary>
        public bool Equals(PictureFormat DestPictureFormat)
        {
            if (W == DestPictureFormat.W && H == DestPictureFormat.H)
                return true;
            else
                return false;
        }

        public bool LessThan(PictureFormat PictureFormat)
        {
            // This compares pixel counts, not dimensions. 800X600 (480,000) is less than 1280X720
            // (921,600). Two sizes of equal area, such as 640X480 and 480X640, are neither less
            // than the other.
            return ((W * H) < (PictureFormat.W * PictureFormat.H));
        }

        public bool Equal(PictureFormat PictureFormat)
        {
            return ((W == PictureFormat.W) && (H == PictureFormat.H));
        }

        /// <summary>
        /// Получить старый формат сжатия картинки.
        /// </summary>
        public Enums.OldPictureFormat OldPictureFormat
        {
            get
            {
                // The scan runs over all 50 codes from the highest down, so when several codes
                // share a size, the highest one wins. For example, 352x288 matches CIF, QQCIF,
                // CIFQCIF, CIFQQCIF, DCIF and 352X288, and returns ENC_352X288_FORMAT. 704x576
                // returns ENC_704X576_FORMAT rather than ENC_4CIF_FORMAT.
                for (int i = 49; i >= 0; i--)
                {
                    uint _W; uint _H;
                    GetPictureSizes((Enums.OldPictureFormat)i, out _W, out _H);
                    if ((W == _W) && (H == _H)) return (Enums.OldPictureFormat)i;
                }
                // A size with no code falls back to this one, and the table maps it to 352x288. So
                // converting 1000X1000 to a code and back yields 352x288.
                return Enums.OldPictureFormat.ENC_CIFQQCIF_FORMAT;
            }

        }

        public PictureFormat(Enums.OldPictureFormat OldPictureFormat)
        {
            // GetPictureSizes assigns both out parameters on every path, which meets the rule that
            // a struct constructor assigns all fields.
            GetPictureSizes(OldPictureFormat, out W, out H);
        }

        /// <summary>
        /// Функция, получающая размеры картинок из старого формата.
        /// </summary>
        /// <param name="OldPictureFormat">Старый формат картинки.</param>
        /// <param name="W">Ширина картинки.</param>
        /// <param name="H">Высота картинки.</param>

        private static void GetPictureSizes(Enums.OldPictureFormat OldPictureFormat, out uint W, out uint H)
        {
            // Several codes share a size, so this mapping cannot be reversed uniquely; the
            // OldPictureFormat property settles the ties by taking the highest code.
            switch (OldPictureFormat)
            {
                case Enums.OldPictureFormat.ENC_CIF_FORMAT:
                    W = 352; H = 288; break;
                case Enums.OldPictureFormat.ENC_QCIF_FORMAT:
                    W = 176; H = 144; break;
                case Enums.OldPictureFormat.ENC_2CIF_FORMAT:
                    W = 704; H = 288; break;
                case Enums.OldPictureFormat.ENC_4CIF_FORMAT:
                    W = 704; H = 576; break;
                case Enums.OldPictureFormat.ENC_QQCIF_FORMAT:
                    W = 352; H = 288; break;
                case Enums.OldPictureFormat.ENC_CIFQCIF_FORMAT:
                    W = 352; H = 288; break;
                case Enums.OldPictureFormat.ENC_CIFQQCIF_FORMAT:
                    W = 352; H = 288; break;
                case Enums.OldPictureFormat.ENC_DCIF_FORMAT:
                    W = 352; H = 288; break;
                case Enums.OldPictureFormat.ENC_VGA_FORMAT:
                    W = 640; H = 480; break;
                case Enums.OldPictureFormat.ENC_160X90_FORMAT:
                    W = 160; H = 90; break;
                case Enums.OldPictureFormat.ENC_160X120_FORMAT:
                    W = 160; H = 120; break;
                case Enums.OldPictureFormat.ENC_176X144_FORMAT:
                    W = 176; H = 144; break;
                case Enums.OldPictureFormat.ENC_240X180_FORMAT:
                    W = 240; H = 180; break;
                case Enums.OldPictureFormat.ENC_320X180_FORMAT:
                    W = 320; H = 180; break;
                case Enums.OldPictureFormat.ENC_320X240_FORMAT:
                    W = 320; H = 240; break;
                case Enums.OldPictureFormat.ENC_352X288_FORMAT:
                    W = 352; H = 288; break;
                case Enums.OldPictureFormat.ENC_480X270_FORMAT:
                    W = 480; H = 270; break;
                case Enums.OldPictureFormat.ENC_480X360_FORMAT:
                    W = 480; H = 360; break;
                case Enums.OldPictureFormat.ENC_640X360_FORMAT:
                    W = 640; H = 360; break;
                case Enums.OldPictureFormat.ENC_640X480_FORMAT:
                    W = 640; H = 480; break;
                case Enums.OldPictureFormat.ENC_704X480_FORMAT:
                    W = 704; H = 480; break;
                case Enums.OldPictureFormat.ENC_704X576_FORMAT:
                    W = 704; H = 576; break;
                case Enums.OldPictureFormat.ENC_800X450_FORMAT:
                    W = 800; H = 450; break;
                case Enums.OldPictureFormat.ENC_800X600_FORMAT:
                    W = 800; H = 600; break;
                case Enums.OldPictureFormat.ENC_1024X768_FORMAT:
                    W = 1024; H = 768; break;
                case Enums.OldPictureFormat.ENC_1280X720_FORMAT:
                    W = 1280; H = 720; break;
                case Enums.OldPictureFormat.ENC_1280X960_FORMAT:
                    W = 1280; H = 960; break;
                case Enums.OldPictureFormat.ENC_1280X1024_FORMAT:
                    W = 1280; H = 1024; break;
                case Enums.OldPictureFormat.ENC_1600X1200_FORMAT:
                    W = 1600; H = 1200; break;
                case Enums.OldPictureFormat.ENC_1920X1080_FORMAT:
                    W = 1920; H = 1080; break;
                case Enums.OldPictureFormat.ENC_2048X1152_FORMAT:
                    W = 2048; H = 1152; break;
                case Enums.OldPictureFormat.ENC_2048X1536_FORMAT:
                    W = 2048; H = 1536; break;
                case Enums.OldPictureFormat.ENC_352X240_FORMAT:
                    W = 352; H = 240; break;
                case Enums.OldPictureFormat.ENC_720x576_FORMAT:
                    W = 720; H = 576; break;
                case Enums.OldPictureFormat.ENC_2592x1944_FORMAT:
                    W = 2592; H = 1944; break;
                case Enums.OldPictureFormat.ENC_1280X800_FORMAT:
                    W = 1280; H = 800; break;
                case Enums.OldPictureFormat.ENC_1024X640_FORMAT:
                    W = 1024; H = 640; break;
                case Enums.OldPictureFormat.ENC_800X500_FORMAT:
                    W = 800; H = 500; break;
                case Enums.OldPictureFormat.ENC_640X400_FORMAT:
                    W = 640; H = 400; break;
                case Enums.OldPictureFormat.ENC_480X300_FORMAT:
                    W = 480; H = 300; break;
                case Enums.OldPictureFormat.ENC_320X200_FORMAT:
                    W = 320; H = 200; break;
                case Enums.OldPictureFormat.ENC_160X100_FORMAT:
                    W = 160; H = 100; break;
                case Enums.OldPictureFormat.ENC_320X176_FORMAT:
                    W = 320; H = 176; break;
                case Enums.OldPictureFormat.ENC_2560X2048_FORMAT:
                    W = 2560; H = 2048; break;
                case Enums.OldPictureFormat.ENC_2560X1920_FORMAT:
                    W = 2560; H = 1920; break;
                case Enums.OldPictureFormat.ENC_3072X2048_FORMAT:
                    W = 3072; H = 2048; break;
                case Enums.OldPictureFormat.ENC_1400X1050_FORMAT:
                    W = 1400; H = 1050; break;
                case Enums.OldPictureFormat.ENC_854X480_FORMAT:
                    W = 854; H = 480; break;
                case Enums.OldPictureFormat.ENC_720X480_FORMAT:
                    W = 720; H = 480; break;
                case Enums.OldPictureFormat.ENC_480X272_FORMAT:
                    W = 480; H = 272; break;
                default:
                    // An integer cast to the enum outside its 50 members gives 0x0, whose Text is
                    // "0X0".
                    W = 0; H = 0; break;
            }
        }
    }
}
