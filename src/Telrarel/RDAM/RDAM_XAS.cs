using System;
using System.IO;

namespace Telrarel.RDAM
{
    public class AnnotationImageWithName
    {
        public string Header { get; internal set; }
        public byte[] Image { get; internal set; }
    }

    /// <summary>
    /// This class carries an odd meaning. It can have either of two following formats:
    /// 
    /// 1. Annotation information may either includes the image part or not. If so 
    /// it may be the one comes just after 4 bytes of VL_Data (length field) 
    /// Also, it may include header of "#!XATyp:Normal"
    /// 
    /// +------------------+
    /// |VL header( 4byte) |
    /// +------------------+
    /// |HeaderStr(optional|
    /// |    of 48 byte)   |
    /// +------------------+
    /// |Annotation Body   |
    /// |..................|
    /// 
    /// 
    /// 2. Image format mabye like this
    /// 
    /// +------------------+
    /// |VL header( 4byte) |
    /// +------------------+
    /// |VL header( 4byte) |
    /// +------------------+
    /// |Annotation Body   |   // You can decide to have head or not
    /// |..................|   //Later anno Body is only for a consideration of future extenting
    ///                        //now (v001.03a) we insert image for img
    ///                        //If header means Normal Annnotation or Array Annotation
    ///                        //img should be stretched in ArrayAnnotation type.
    ///                        //Byte[] img
    /// </summary>
    internal class RDAM_XAS : RDAMfileDataBlock
    {
        /// <summary>
        /// A stored header must start with this prefix; it is added on Write and stripped on read.
        /// </summary>
        const string xasHeaderString = "#!XATyp:";
        const int xasHeaderStrLen = 8;

        XtraDataSerializer xds;

        internal bool IsBinary
        {
            get { return xds.IsBinary; }
        }

        internal long Location
        {
            get { return fpos_XAS; }
        }

        internal bool IsOldAnnot { get; private set; }

        long annotationStartPosition = -1;

        internal RDAM_XAS(RDAMfileDataAccess facc, RDAMfileDataBlock prev, bool isBinary)
            : base(0, facc, prev)
        {
            xds = new XtraDataSerializer(isBinary);
            IsOldAnnot = false;
        }

        internal RDAM_XAS(RDAMfileDataAccess facc, RDAMfileDataBlock prev)
            : base(0, facc, prev)
        {
            xds = new XtraDataSerializer(true);
            IsOldAnnot = false;
        }

        internal override void Read()
        {
            throw new Exception("default Read method cannot be applicable for XAS");
        }

        internal object Read(Type objType, bool isBinary)
        {
            //Annotation Header;
            if (TryToReadHeader() != null)
            {
                // The header was found, so reading goes back to the record after it.
                facc.Seek(annotationStartPosition, SeekOrigin.Begin);
            }
            else
            {
                // No header, so the data begins at the block start and the probe's reads are
                // undone.
                LocateStart();
            }

            object obj = xds.Read(facc, objType, isBinary);

            IsOldAnnot = xds.IsOldAnnot;

            return obj;
        }

        internal object Read(Type objType)
        {
            return Read(objType, xds.IsBinary);
        }

        //v002.10 added pcrho
        //v002.03
        //v001.06
        internal string TryToReadHeader()
        {
            // Always starts from the block start, so calling this moves the stream position.
            LocateStart();

            facc.ResetRead();

            VL_Data xvl = facc.Read();

            //v002.03a Annotation header read
            long currentPosition = facc.Position - 4;
            annotationStartPosition = -1;

            xvl.UnpackData();

            try
            {
                string annotationHeader = null;

                // read first header "#!XATyp:Normal" or "#!RDArt:~"
                xvl.UnpackData(out annotationHeader);

                //v001.06
                //all new header is supposed to 8+ char. note that previous version of 
                //this failed to check the string length
                if (annotationHeader != null && xasHeaderStrLen < annotationHeader.Length && String.Compare(annotationHeader, 0, xasHeaderString, 0, xasHeaderStrLen) == 0)//v002.03
                {
                    annotationStartPosition = currentPosition;
                    // For "#!XATyp:Normal" this returns "Normal".
                    string headerType = annotationHeader.Substring(xasHeaderStrLen);
                    return headerType;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        //v002.03
        //* this method is depricated
        //* use ReadImageWhole instead
        //* AnnotationImageWithName may carry a Header
        [Obsolete("Use ReadImageWhole", true)]
        internal byte[] ReadImage()
        {
            LocateStart();
            IsOldAnnot = false;
            
            byte[] imgData;

            //obsolete code check to continue reading
            facc.ResetRead();

            VL_Data imgVl = facc.Read();

            imgVl.UnpackData();
            try
            {
                imgVl.UnpackData(out imgData);

                // read second image data
                if (facc.Read() != null)//if there is second header in this file
                {
                    imgData = ReadOldImage();
                }
            }
            catch
            {
                imgData = ReadOldImage();
            }

            return imgData;
        }

        //v002.03
        private byte[] ReadOldImage()
        {
            LocateStart();
            byte[] imgData;

            //obsolete code check to continue reading
            facc.ResetRead();

            VL_Data imgVl = facc.Read();
            // Moves past the first field before taking the image through UnpackData2.
            imgVl.UnpackData();//first header which could not be there in image via older dll
            imgVl.UnpackData2(out imgData);

            // read second image data
            if (facc.Read() != null)//if there is second header in this file
            {
                // A record after the one read by UnpackData2 means the layout is not understood.
                throw new ApplicationException("ReadImage failed to retrieve annotation data");
            }
           
            // Data that came only through this path is flagged as old-format annotation.
            IsOldAnnot = true;
            return imgData;
        }

        internal AnnotationImageWithName ReadImageWhole()
        {
            AnnotationImageWithName annotImgData = new AnnotationImageWithName()
            { Header = null, Image = null};

            //v002.10, first readheader if there is or not
            string headerTag = TryToReadHeader();
            //Annotation Header
            if (headerTag != null)
            {
                annotImgData.Header = headerTag;
                // annotationStartPosition is the start of the record after the header, so the
                // read below takes the image.
                facc.Seek(annotationStartPosition, SeekOrigin.Begin);
            }
            else
            {
                LocateStart();
            }
            IsOldAnnot = false;

            byte[] imgData;

            //obsolete code check to continue reading
            facc.ResetRead();

            VL_Data imgVl = facc.Read();

            imgVl.UnpackData();
            try
            {
                imgVl.UnpackData(out imgData);

                // read second image data
                if (facc.Read() != null)//if there is second header in this file
                {
                    imgData = ReadOldImage();
                }
            }
            catch
            {
                imgData = ReadOldImage();
            }

            annotImgData.Image = imgData;

            return annotImgData;
        }



        public override void Write()
        {
            throw new Exception("default Write method cannot be applicable for XAS");
        }

        internal void Write(string header, object obj, bool isBinary)
        {
            LocateStart();
            IsOldAnnot = false;
            if (header != null)
            {
                // The prefix is added here and removed again by TryToReadHeader.
                header = xasHeaderString + header;
                // The +2 leaves room for whatever PackData adds to a string; the length is counted
                // in characters.
                VL_Data xvl = new VL_Data((UInt32)(header.Length + 2));
                xvl.PackData(header);
                facc.Write(xvl);
            }
            // WriteEOS ends the annotation, and readers use it to tell one record from several.
            xds.Write(facc, obj, isBinary);
            facc.WriteEOS();
        }

        internal void Write(string header, object obj)
        {
            Write(header, obj, xds.IsBinary);
        }

        //v002.03a
        [Obsolete("Use Write with header argument")]
        internal void Write(object obj, bool isBinary)
        {
            Write(null, obj, isBinary);
        }

        //v002.03a
        [Obsolete("Use Write with header argument")]
        internal void Write(object obj)
        {
            Write(null, obj, xds.IsBinary);
        }

        //v002.03a
        //v002.07
        //Use WriteImageWhole
        [Obsolete("Use WriteImageWhole", true)]
        internal void WriteImage(byte[] img)
        {
            LocateStart();
            VL_Data xvl = new VL_Data((UInt32)(img.Length + 4));
            IsOldAnnot = false;
            xvl.PackData(img, img.Length);
            facc.Write(xvl);
            facc.WriteEOS();
        }


        //to write header and image continuously
        internal void WriteImageWhole(AnnotationImageWithName annotationImageWithName)
        {
            LocateStart();
            IsOldAnnot = false;
            //write header only when it is not null, i.e.,there is header
            if (annotationImageWithName.Header != null)
            {
                // As in Write, the prefix is added here and stripped again by TryToReadHeader, so
                // a header read by ReadImageWhole is stored back the same way.
                string header = xasHeaderString + annotationImageWithName.Header;
                VL_Data xvl = new VL_Data((UInt32)(header.Length + 2));
                xvl.PackData(header);
                facc.Write(xvl);
            }
            // Image length plus 4 bytes, for the length field PackData writes with the bytes.
            VL_Data imgVl = new VL_Data((UInt32)(annotationImageWithName.Image.Length + 4));
            imgVl.PackData(annotationImageWithName.Image, annotationImageWithName.Image.Length);
            facc.Write(imgVl);
            facc.WriteEOS();
        }

        internal override void UpdateFposByCurrent()
        {
            base.UpdateFposByCurrent();
            fpos_XAS = fpos;

            if (RDAMfileDataAccess.DEBUG)
                Console.WriteLine("> XAS.UpdateFposByCurrent pos={0}", fpos);
        }

        internal bool IsUpdateNeeded()
        {
            // True when the stream has moved since the stored position, meaning the table entry is
            // out of date.
            if (fpos_XAS != facc.Position) return true;
            return false;
        }

        public override object GetInternalData(string key)
        {
            switch (key)
            {
                case "xds": return xds;
                case "Location": return Location;
                case "IsBinary": return IsBinary;
                case "IsOldAnnot": return IsOldAnnot;
                default: return base.GetInternalData(key);
            }
        }
    }
}
